using UnityEngine;

namespace PelnoLor.Events
{
    /// <summary>
    /// Interface for drag events.
    /// </summary>
    public interface IDrag : IDragStart, IDragEnd, IInputEvent
    {
        /// <summary>
        /// Gets a value indicating whether this instance is dragged.
        /// </summary>
        bool IsDragged { get; }

        /// <summary>
        /// Called while dragging.
        /// </summary>
        /// <param name="position">Position.</param>
        void OnDrag(Vector3 position);
    }
}
