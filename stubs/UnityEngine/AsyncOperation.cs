// Stand-in for the Unity engine: AsyncOperation, work that finishes later; a coroutine yielding it waits until isDone.
// The stand-in's own code that does the work (e.g. a web request) reports the end with SetDone.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        protected internal void SetDone()
        {
            m_IsDone = true;
        }
    }
}
