/*
 * Exposes the hospital level at which an element becomes unlocked.
 */
namespace PelnoLor.Prototype
{
    /// <summary>
    /// Interface which requieres an hospital level to be unlocked
    /// </summary>
    public interface IUnlockLevel
    {
        int UnlockLevel { get; }
    }
}
