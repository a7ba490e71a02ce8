// Stand-in for the Spine runtime: TrackEntry, one animation set or queued on a track of an AnimationState.
namespace Spine
{
    public class TrackEntry
    {
        internal TrackEntry next;
        internal float lastTime;
        internal bool completed;

        internal TrackEntry(Animation animation, bool loop, float delay)
        {
            Animation = animation;
            Loop = loop;
            Delay = delay;
        }

        public Animation Animation { get; private set; }

        public bool Loop { get; set; }

        // Seconds to wait before playing; for a queued entry, counted from the start of the entry before it.
        public float Delay { get; set; }

        public float TrackTime { get; set; }

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.name;
        }
    }
}
