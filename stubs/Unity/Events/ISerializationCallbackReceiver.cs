// Stand-in for UnityEngine.ISerializationCallbackReceiver: the interface the JsonUtility replacement
// calls around (de)serialization.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
