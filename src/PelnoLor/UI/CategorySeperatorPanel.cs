/*
 * A separator row with a category title (txt_DoctorCategory) between the groups of the doctors
 * list (DoctorsDialog.SetSeperator); it takes its place in the VerticalList like any other item.
 */
namespace PelnoLor.UI
{
    public class CategorySeperatorPanel : UIItem
    {
    }
}
