// Stand-in for the Unity engine: IEventSystemHandler (marker of the pointer event interfaces).
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }
}
