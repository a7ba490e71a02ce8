
namespace PelnoLor.Prototype
{
    /// <summary>
    /// Small interface to show, that this element has a level of quality
    /// </summary>
    public interface IQuality
    {
        /// <summary>
        /// Gets the quality.
        /// </summary>
        /// <value>The quality.</value>
        int Quality { get; }
    }
}
