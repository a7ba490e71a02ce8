// Stand-in for the Unity engine: IPointerClickHandler (receives a click released over the object).
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
    }
}
