// Stand-in for UnityEngine.AudioSource and AudioClip: no sound headless; the source keeps its
// volume; playing a clip makes no sound.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;

        public void PlayOneShot(AudioClip clip) { }
    }
}
