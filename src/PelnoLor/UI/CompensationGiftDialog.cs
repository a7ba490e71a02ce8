/*
 * A gift dialog shown as compensation. Like the other reward dialogs (Dialog.OnPointerClick) it
 * does not close on a click beside it, only with its btn_Close.
 */
namespace PelnoLor.UI
{
    public class CompensationGiftDialog : Dialog
    {
        protected override void InitializeCustom()
        {
        }
    }
}
