using UnityEngine;

namespace PelnoLor.Base
{
    /// <summary>
    /// A span of game time that starts when it is created and ends after the given seconds or when it is cancelled.
    /// </summary>
    public class Interval
    {
        private float end;

        public Interval(float seconds)
        {
            end = Time.time + seconds;
        }

        public float RemainingSeconds
        {
            get { return Mathf.Max(0f, end - Time.time); }
        }

        public void Cancel()
        {
            end = Time.time;
        }
    }
}
