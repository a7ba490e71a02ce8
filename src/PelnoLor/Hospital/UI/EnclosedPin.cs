/*
 * Shows an enclosed pin as it is laid out. Customize changes nothing and the pin listens to no
 * process, so only the base Pin behaviour applies.
 */
using PelnoLor.Core;
using NonPlayerCharacter;
using PelnoLor.Prototype;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;
using Alvario.Modules.Processes;
using Process = Alvario.Modules.Processes.Process;

namespace PelnoLor.Hospital.UI
{
    public class EnclosedPin : Pin
    {
        protected override void Customize(object obj)
        {
        }

        protected override void ListenTo(Process process, bool listen)
        {
            // Nothing to do here...
        }
    }
}
