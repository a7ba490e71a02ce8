// Stand-in for the Unity engine: BaseEventData (an event payload raised by an EventSystem).
namespace UnityEngine.EventSystems
{
    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
