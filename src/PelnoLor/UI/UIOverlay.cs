/*
 * Added by UIItem.RefreshMaterials: gives every Graphic below its object (inactive ones included)
 * the UI overlay material (SpriteResources.GetOverlayShader).
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class UIOverlay : MonoBehaviour
    {
        public void SetMaterialsForGraphics()
        {
            Material overlay = SpriteResources.Instance.GetOverlayShader();

            foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
            {
                graphic.material = overlay;
            }
        }
    }
}
