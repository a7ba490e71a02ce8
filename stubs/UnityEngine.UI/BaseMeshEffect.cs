// Stand-in for the Unity engine: BaseMeshEffect (base of the effects that alter a Graphic's mesh; nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UIBehaviour
    {
    }
}
