namespace PelnoLor.Events
{
    /// <summary>
    /// Base interface for all input events.
    /// </summary>
    public interface IInputEvent
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is interactable.
        /// </summary>
        bool Interactable { get; set; }
    }
}
