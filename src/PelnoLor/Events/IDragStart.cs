using UnityEngine;

namespace PelnoLor.Events
{
    /// <summary>
    /// Interface for the start of a drag.
    /// </summary>
    public interface IDragStart : IInputEvent
    {
        /// <summary>
        /// Called when dragging starts.
        /// </summary>
        /// <param name="position">Position.</param>
        void OnDragStart(Vector3 position);
    }
}
