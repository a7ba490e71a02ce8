// Stand-in for the Unity engine: Time. The frame loop (FrameLoop.Step) advances it; real time is not read, so runs are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeDouble;
        internal static double unscaledTimeDouble;
        internal static float m_DeltaTime;
        internal static float m_UnscaledDeltaTime;
        internal static int m_FrameCount;
        private static float m_TimeScale = 1f;
        private static float m_FixedDeltaTime = 0.02f;

        public static float time
        {
            get { return (float)timeDouble; }
        }

        public static float deltaTime
        {
            get { return m_DeltaTime; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledTimeDouble; }
        }

        // Unscaled time since the start (simulated: the sum of the frame loop's steps).
        public static float realtimeSinceStartup
        {
            get { return (float)unscaledTimeDouble; }
        }

        public static float timeScale
        {
            get { return m_TimeScale; }
            set { m_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return m_FixedDeltaTime; }
            set { m_FixedDeltaTime = value; }
        }

        public static int frameCount
        {
            get { return m_FrameCount; }
        }
    }
}
