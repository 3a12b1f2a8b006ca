// Stand-in for UnityEngine.ScriptableObject: a data asset base class (the Spine stand-in's assets derive from it).
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }
}
