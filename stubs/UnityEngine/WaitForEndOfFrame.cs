// Stand-in for the Unity engine: WaitForEndOfFrame, a coroutine wait until the end of the frame.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
