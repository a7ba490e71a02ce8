using UnityEngine;

namespace PelnoLor.Events
{
    /// <summary>
    /// Interface for click events.
    /// </summary>
    public interface IClick : IInputEvent
    {
        /// <summary>
        /// Called on click.
        /// </summary>
        /// <param name="pos">Position.</param>
        void OnClick(Vector3 pos);
    }
}
