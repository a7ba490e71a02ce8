using UnityEngine;

namespace PelnoLor.Events
{
    /// <summary>
    /// Interface for press events.
    /// </summary>
    public interface IPress : IInputEvent
    {
        /// <summary>
        /// Called on press.
        /// </summary>
        /// <param name="pos">Position.</param>
        void OnPress(Vector3 pos);
    }
}
