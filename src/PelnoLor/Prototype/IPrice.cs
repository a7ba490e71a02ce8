/*
 * Lets any prototype expose its price through one shared read-only property.
 */

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Small interface to access the Price on a Prototype
    /// </summary>
    public interface IPrice
    {
        Price Price { get; }
    }
}
