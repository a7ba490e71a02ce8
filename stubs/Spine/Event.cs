// Stand-in for the Spine runtime: Event (a keyed user event fired by an animation) and its EventData.
namespace Spine
{
    public class Event
    {
        private readonly EventData data;

        public EventData Data
        {
            get { return data; }
        }

        public override string ToString()
        {
            return data.Name;
        }
    }

    public class EventData
    {
        private readonly string name;

        public string Name
        {
            get { return name; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
