// Stand-in for the Unity engine: YieldInstruction, base of the values a coroutine yields to wait.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
