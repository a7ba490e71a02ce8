// Stand-in for the Unity engine: ISerializationCallbackReceiver (called by JsonUtility before writing and after reading).
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
