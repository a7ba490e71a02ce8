// Stand-in for the Unity engine: EventSystem (the scene's UI event hub; nothing is drawn, so the objects under
// the pointer are the ones a harness or test lists in PointerTargets).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> eventSystems = new List<EventSystem>();

        /// <summary>
        /// Stand-in only: the UI objects that the pointer is over, in front-to-back order.
        /// </summary>
        public readonly List<GameObject> PointerTargets = new List<GameObject>();

        public static EventSystem current
        {
            get { return eventSystems.Count > 0 ? eventSystems[0] : null; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            eventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            eventSystems.Remove(this);
            base.OnDisable();
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (GameObject target in this.PointerTargets)
            {
                if (target != null && target.activeInHierarchy)
                {
                    raycastResults.Add(new RaycastResult { gameObject = target });
                }
            }
        }

        public bool IsPointerOverGameObject()
        {
            List<RaycastResult> results = new List<RaycastResult>();
            this.RaycastAll(new PointerEventData(this), results);
            return results.Count > 0;
        }
    }
}
