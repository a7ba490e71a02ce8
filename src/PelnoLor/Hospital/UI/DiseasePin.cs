/*
 * Shows a patient's disease. The underlay sprite comes from the disease quality value and the icon
 * from the disease id, so the sprite paths must follow those names.
 */
using PelnoLor.Core;
using NonPlayerCharacter;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;
using Alvario.Modules.Processes;
using Process = Alvario.Modules.Processes.Process;

namespace PelnoLor.Hospital.UI
{
    public class DiseasePin : Pin
    {
        protected override void Customize(object obj)
        {
            // Only PatientData changes the pin. Any other object, and any missing image, is
            // skipped.
            if (obj is PatientData)
            {
                PatientData data = (PatientData)obj;

                if (underlay != null)
                {
                    underlay.sprite = SpriteResources.Instance.GetFromPath("Art/Pins/icon_quality_" + data.DiseaseQualityValue);
                }
                if (icon != null)
                {
                    icon.sprite = SpriteResources.Instance.GetFromPath("Art/Diseases/icon_" + data.Disease.Id);
                }
            }
        }

        protected override void ListenTo(Process process, bool listen)
        {
            // Nothing to do here...
        }
    }
}
