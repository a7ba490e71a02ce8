// Stand-in for the Unity engine: VerticalLayoutGroup (stacks its children in a column).
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
