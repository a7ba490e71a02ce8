// Stand-in for the Unity engine: AsyncOperation, work that finishes later; a coroutine yielding it waits until isDone.
// The stand-in's own code that does the work (e.g. a web request) reports progress with SetProgress and the end with SetDone.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;
        private float m_Progress;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public float progress
        {
            get { return m_IsDone ? 1f : m_Progress; }
        }

        protected internal void SetProgress(float value)
        {
            m_Progress = value;
        }

        protected internal void SetDone()
        {
            m_Progress = 1f;
            m_IsDone = true;
        }
    }
}
