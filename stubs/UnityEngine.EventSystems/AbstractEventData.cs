// Stand-in for the Unity engine: AbstractEventData (base of the event payloads).
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
    }
}
