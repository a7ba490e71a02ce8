using UnityEngine;

namespace PelnoLor.Events
{
    /// <summary>
    /// Interface for release events.
    /// </summary>
    public interface IRelease : IInputEvent
    {
        /// <summary>
        /// Called on release.
        /// </summary>
        /// <param name="position">Position.</param>
        void OnRelease(Vector3 position);
    }
}
