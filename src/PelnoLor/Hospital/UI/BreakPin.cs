/*
 * Shows a break pin. Customize only plays its sound, and the pin does not listen to any process.
 */
using UnityEngine;
using NonPlayerCharacter;
using UnityEngine.UI;
using Alvario.Modules.Processes;

namespace PelnoLor.Hospital.UI
{
    public class BreakPin : Pin
    {
        protected override void Customize(object obj)
        {
            SoundManager.Instance.InvokeSound(SoundManager.Sounds.BreakPinAppears);
        }

        protected override void ListenTo(Process process, bool listen)
        {
        }
    }
}
