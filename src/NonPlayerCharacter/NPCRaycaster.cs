/*
 * Click raycaster for characters. It casts a ray from the main camera through the screen point,
 * collects every IClick component on the hit colliders, and forwards the click to each
 * interactable one.
 */
using System.Collections.Generic;
using System.Linq;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Events;
using UnityEngine;

namespace NonPlayerCharacter
{
    public class NPCRaycaster : Raycaster<IClick>, IClick, IInputEvent
    {
        List<IDrag> dragged = new List<IDrag>();

        public bool IsDragged { get { return true; } }

        public override IClick[] RaycastAll(Vector3 screenPosition)
        {
            // When the raycaster is not interactable, the result is null rather than an empty
            // array.
            if (!Interactable)
                return null;
            
            var result = new List<IClick>();

            var ray = Camera.main.ScreenPointToRay(screenPosition);

            Debug.DrawLine(ray.origin, ray.origin + ray.direction * 100.0f, Color.magenta, 1.5f/4);
            
            // The layer mask 256 limits hits to a single layer, and Depth caps the ray length.
            foreach (var hit in Physics.RaycastAll(ray, Depth, 256))
                foreach (var component in hit.collider.GetComponents<Component>())
                    if (component is IClick)
                        result.Add(component as IClick);
            
            return result.ToArray();
        }

        public void OnClick(Vector3 pos)
        {
            foreach (var click in RaycastAll(pos).Where(o => o.Interactable).OfType<IClick>())
                click.OnClick(pos);
        }
    }
}
