// Stand-in for the Unity engine: HorizontalLayoutGroup (stacks its children in a row).
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
