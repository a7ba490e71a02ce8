/*
 * Shows a pin marking an angry character. Customize disables the pin's Button, so the pin can be
 * seen but not tapped.
 */
using UnityEngine.UI;
using Alvario.Modules.Processes;

namespace PelnoLor.Hospital.UI
{
    public class AngryPin : Pin
    {
        protected override void Customize(object obj)
        {
            GetComponent<Button>().enabled = false;
        }

        protected override void ListenTo(Process process, bool listen)
        {
            // Nothing to do here...
        }
    }
}
