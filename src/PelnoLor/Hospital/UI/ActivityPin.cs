/*
 * Shows an activity pin over a patient or a doctor, with an icon picked at random from a pool for
 * that character type. Customize stores the pin handler, applies the icon at its native size and
 * plays a sound. Collecting the pin adds one to a saved counter and raises a static event that any
 * listener can observe.
 */
using PelnoLor.Core;
using NonPlayerCharacter;
using PelnoLor.Prototype;
using PelnoLor.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Alvario.Modules.Processes;
using Process = Alvario.Modules.Processes.Process;

namespace PelnoLor.Hospital.UI
{
    public class ActivityPin : Pin
    {
        /// <summary>
        /// The pool of icon paths for each character type. Patients have four and doctors three.
        /// </summary>
        private static readonly Dictionary<NPCTypes, List<string>> iconPaths = new Dictionary<NPCTypes, List<string>>
        {
            {
                NPCTypes.Patient, new List<string>
                {
                    "Art/Pins/Icon_Activity_Bonbon",
                    "Art/Pins/Icon_Activity_Drink",
                    "Art/Pins/Icon_Activity_Patch",
                    "Art/Pins/Icon_Activity_Thermometer"
                }
            },
            {
                NPCTypes.Doctor, new List<string>
                {
                    "Art/Pins/Icon_Activity_Eat",
                    "Art/Pins/Icon_Activity_Game",
                    "Art/Pins/Icon_Activity_Music"
                }
            }
        };

        public delegate void ActivityPinCallback();
        public static event ActivityPinCallback Collected;

        /// <summary>
        /// Takes only patient or doctor pin handlers. Any other object returns early, with no icon
        /// change and no sound.
        /// </summary>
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
            List<string> paths;
            if (iconPaths.TryGetValue(handler is PatientPinHandler ? NPCTypes.Patient : NPCTypes.Doctor, out paths))
            {
                // Random.Range with int bounds excludes the upper bound, so for four patient icons
                // the index is 0 to 3.
                Sprite sprite = SpriteResources.Instance.GetFromPath(paths[UnityEngine.Random.Range(0, paths.Count)]);
                icon.sprite = sprite;

                RectTransform rt = icon.gameObject.GetComponent<RectTransform>();
                // Sets the icon's RectTransform to the sprite's pixel size, so the icon is never
                // stretched.
                rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }

            SoundManager.Instance.InvokeSound(SoundManager.Sounds.ActivityIn);
        }

        protected override void ListenTo(Process process, bool listen)
        {
            // Nothing to do here...
        }

        /// <summary>
        /// Adds one to the saved "ActivityPinsCollected" count before notifying listeners.
        /// </summary>
        public void FireCollected()
        {
            SaveHandler.Module.Set("ActivityPinsCollected", SaveHandler.Module.Get<int>("ActivityPinsCollected", 0) + 1);

            if (Collected != null)
            {
                Collected();
            }
        }
    }
}
