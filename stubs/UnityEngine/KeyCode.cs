// Stand-in for the Unity engine: KeyCode (keyboard keys, with Unity's values for the keys the code reads).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }
}
