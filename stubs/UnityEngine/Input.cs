// Stand-in for the Unity engine: Input. Idle (no buttons, keys, touches or axes, mouse at 0,0) unless a test feeds the
// mouse with the stand-in's own methods below. A press or release takes effect in the next frame that the frame loop
// runs: GetMouseButtonDown is true during that frame only, GetMouseButton from it until the release takes effect. The
// mouse position and axes take effect at once and hold until set again.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private struct Presses
        {
            public int downFrame;
            public int upFrame;
        }

        private static readonly Dictionary<int, Presses> mouseButtons = new Dictionary<int, Presses>();
        private static readonly Dictionary<KeyCode, Presses> keys = new Dictionary<KeyCode, Presses>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        private static readonly List<Touch> touches = new List<Touch>();

        public static Vector3 mousePosition { get; private set; }

        public static int touchCount
        {
            get { return touches.Count; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetMouseButton(int button)
        {
            return Held(mouseButtons, button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            Presses presses;
            return mouseButtons.TryGetValue(button, out presses) && presses.downFrame == Time.frameCount;
        }

        public static bool GetMouseButtonUp(int button)
        {
            Presses presses;
            return mouseButtons.TryGetValue(button, out presses) && presses.upFrame == Time.frameCount;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            Presses presses;
            return keys.TryGetValue(key, out presses) && presses.downFrame == Time.frameCount;
        }

        public static float GetAxis(string axisName)
        {
            float value;
            return axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        // --- Feeding (the stand-in's own API, for tests) ---

        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        public static void PressMouseButton(int button)
        {
            mouseButtons[button] = Press();
        }

        public static void ReleaseMouseButton(int button)
        {
            Release(mouseButtons, button);
        }

        // E.g. "Mouse ScrollWheel": positive scrolls forward.
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        // Back to idle.
        public static void Reset()
        {
            mouseButtons.Clear();
            keys.Clear();
            axes.Clear();
            touches.Clear();
            mousePosition = Vector3.zero;
        }

        private static Presses Press()
        {
            return new Presses { downFrame = Time.frameCount + 1, upFrame = int.MaxValue };
        }

        // Releasing something not held does nothing.
        private static void Release<T>(Dictionary<T, Presses> table, T id)
        {
            Presses presses;
            if (table.TryGetValue(id, out presses) && presses.upFrame == int.MaxValue)
            {
                presses.upFrame = Time.frameCount + 1;
                table[id] = presses;
            }
        }

        private static bool Held<T>(Dictionary<T, Presses> table, T id)
        {
            Presses presses;
            return table.TryGetValue(id, out presses) && presses.downFrame <= Time.frameCount && Time.frameCount < presses.upFrame;
        }
    }
}
