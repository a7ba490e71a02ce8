// Stand-in for the Unity engine: CanvasScaler (the design resolution a canvas is scaled from).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution
        {
            get { return this.m_ReferenceResolution; }
            set { this.m_ReferenceResolution = value; }
        }
    }
}
