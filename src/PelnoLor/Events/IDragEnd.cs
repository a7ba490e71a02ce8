using UnityEngine;

namespace PelnoLor.Events
{
    /// <summary>
    /// Interface for the end of a drag.
    /// </summary>
    public interface IDragEnd : IInputEvent
    {
        /// <summary>
        /// Called when dragging ends.
        /// </summary>
        /// <param name="position">Position.</param>
        void OnDragEnd(Vector3 position);
    }
}
