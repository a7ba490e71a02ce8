// Stand-in for the Unity engine: WaitForSeconds, a coroutine wait in game time (scaled by Time.timeScale).
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }
}
