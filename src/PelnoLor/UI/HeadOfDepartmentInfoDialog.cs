/*
 * Information about the head of department, opened from the button over a special treatment room
 * (RoomHeadOfDepartment). Its text is the dialog's own content; it closes with btn_Close.
 */
namespace PelnoLor.UI
{
    public class HeadOfDepartmentInfoDialog : Dialog
    {
        protected override void InitializeCustom()
        {
        }
    }
}
