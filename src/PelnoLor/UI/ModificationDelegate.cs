using PelnoLor.UI;
namespace PelnoLor.UI
{
    /// <summary>
    /// Delegate for modification of a user interface component, like moving.
    /// </summary>
    public delegate void ModificationDelegate(UIItem trigger);
}
