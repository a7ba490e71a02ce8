using UnityEngine;

namespace PelnoLor.Events
{
    /// <summary>
    /// Interface for double click events.
    /// </summary>
    public interface IDoubleClick : IClick, IInputEvent
    {
        /// <summary>
        /// Called on double click.
        /// </summary>
        /// <param name="pos">Position.</param>
        void OnDoubleClick(Vector3 pos);

        /// <summary>
        /// Called when a double click was interrupted.
        /// </summary>
        /// <param name="pos">Position.</param>
        void OnDoubleClickInterrupted(Vector3 pos);
    }
}
