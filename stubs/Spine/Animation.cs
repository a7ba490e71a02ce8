// Stand-in for the Spine runtime: Animation, a named animation of a given duration (no timelines; nothing is drawn).
namespace Spine
{
    public class Animation
    {
        public string name;
        private float duration;

        public Animation(string name, float duration)
        {
            this.name = name;
            this.duration = duration;
        }

        public string Name
        {
            get { return name; }
        }

        public float Duration
        {
            get { return duration; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
