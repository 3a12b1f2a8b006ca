/*
 * Plays one-shot clips and exposes volume through the AudioSource that RequireComponent
 * guarantees; the nested Zenject factory caches that source at creation, so a channel must come
 * from Factory.Create before Volume or PlayOneShot are used.
 */
using Zenject;
using UnityEngine;

namespace CatCafe.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioChannel : MonoBehaviour
    {
        #region Private Fields

        private AudioSource _audioSource;

        #endregion

        #region Public Fields

        public bool IsActive;
        public float Volume { get => _audioSource.volume; set => _audioSource.volume = value; }

        #endregion

        #region Public Methods
        
        public void PlayOneShot(AudioClip audioClip)
        {
            _audioSource.PlayOneShot(audioClip);
        }
        #endregion

        public class Factory : Factory<AudioChannel>
        {
            [Inject]
            public void Initialise()
            {
            }

            public new AudioChannel Create()
            {
                AudioChannel prefab = base.Create();
                // Volume and PlayOneShot both dereference this cached source, so it has to be set
                // here before the channel is handed out.
                prefab._audioSource = prefab.GetComponent<AudioSource>();
                
                return prefab;
            }
        }
    }
}
