/*
 * Moves a position linearly from a source LogicalParent to a destination over a set duration,
 * advanced by repeated Refresh calls; Start restarts and runs the timer, and Ended fires when the
 * timer reaches the duration.
 */
using UnityEngine;

namespace Tutorial.Hands
{
    internal class Drag
    {
        internal DragEvent Started;
        internal DragEvent Ended;

        public Vector3 Position { get; private set; }

        private bool running = false;
        private LogicalParent src, dst;
        private float timer = 0;
        private float duration = 1;

        public Drag(LogicalParent src, LogicalParent dst, float duration)
        {
            this.src = src;
            this.dst = dst;
            // A NaN duration falls back to one second.
            this.duration = float.IsNaN(duration) ? 1 : duration;
            timer = 0;
            running = false;

            Position = this.src;
        }

        public void Refresh(float deltaTime)
        {
            // Position is recomputed before the running check, so a stopped drag still follows
            // moving endpoints; with duration 0.75 and timer 0.3 it sits 40% of the way along.
            Position = Vector3.Lerp(src, dst, Mathf.Clamp01(timer / duration));
            if (!running) return;

            timer += deltaTime;

            if (timer >= duration)
            {
                running = false;
                Position = dst;

                Ended?.Invoke();
            }
        }

        public void Reset()
        {
            timer = 0;
            Position = src;
        }

        public void Start()
        {
            running = true;
            Reset();

            Started?.Invoke();
        }

        internal delegate void DragEvent();
    }
}
