// Stand-in for the Unity engine: Dropdown (a pick-one list control).
namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
    }
}
