// Stand-in for the Unity engine: EventTrigger (a component that forwards pointer events to callbacks set in the editor).
namespace UnityEngine.EventSystems
{
    public class EventTrigger : MonoBehaviour
    {
    }
}
