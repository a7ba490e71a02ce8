/*
 * Shows a bonus pin for a patient or a doctor. Customize stores the handler and plays a sound;
 * tapping the pin counts the collection and pays a fixed soft-currency reward with a visual
 * effect.
 */
using PelnoLor.Prototype;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;
using Alvario.Modules.Processes;
using Process = Alvario.Modules.Processes.Process;

namespace PelnoLor.Hospital.UI
{
    public class BonusPin : Pin
    {
        protected override void Customize(object obj)
        {
            PinHandler handler = null;
            if (obj is PatientPinHandler)
            {
                handler = obj as PatientPinHandler;
            }
            else if (obj is DoctorPinHandler)
            {
                handler = obj as DoctorPinHandler;
            }

            if (handler == null)
            {
                return;
            }

            Handler = handler;

            SoundManager.Instance.InvokeSound(SoundManager.Sounds.ActivityIn);
        }

        protected override void ListenTo(Process process, bool listen)
        {
            // Nothing to do here...
        }

        /// <summary>
        /// The "ChiefDoctorPinReward" constant sets the amount collected and the amount shown by
        /// the effect, which starts from this pin's RectTransform.
        /// </summary>
        public void OnClicked()
        {
            SaveHandler.Module.Set("CollectedBonusPins", SaveHandler.Module.Get<int>("CollectedBonusPins", 0) + 1);
            Price p = new Price(Currencies.SoftCurrency, (int)Constants.Instance.Get("ChiefDoctorPinReward"), true);
            p.Collect(1);

            EffectLayer.Instance.Generate((int)Constants.Instance.Get("ChiefDoctorPinReward"), "softcurrency", GetComponent<RectTransform>());
        }
    }
}
