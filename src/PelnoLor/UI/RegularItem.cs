/*
 * A UIItem subclass that adds no members of its own.
 */
namespace PelnoLor.UI
{
    public class RegularItem : UIItem
    {
        
    }
}
