/*
 * Shows one pin above a doctor and handles clicks on it, driven by events from the doctor's data
 * and from its processes. Setup subscribes to the doctor's exhaustion, recovery and
 * holder-attachment events, and once to the static NPC attachment event. When the doctor ends up
 * in a room that isn't a break room, needs recovery and isn't waiting, a Break pin is spawned.
 * Process events subscribed through ListenTo add Activity or Enclosed pins after recovery and
 * remove the pin when training starts or a collectable is collected. Clicking acts on the pin's
 * type, and OnDestroy removes the subscriptions again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Processes;
using NonPlayerCharacter;
using PelnoLor.Prototype;
using PelnoLor.UI;

namespace PelnoLor.Hospital.UI
{
    public class DoctorPinHandler : PinHandler
    {
        private NonPlayerCharacter.Doctor doctor;
        /// <summary>
        /// Guards the static NPC.Attached subscription, so calling Setup again with another doctor
        /// adds that handler only once.
        /// </summary>
        private bool isListening;

        public void Setup(NonPlayerCharacter.Doctor doctor)
        {
            if (doctor == null)
            {
                throw new ArgumentNullException("doctor");
            }

            // Returning for the same doctor keeps its data events from being subscribed twice,
            // which would make every handler run twice per event.
            if (this.doctor == doctor)
            {
                return;
            }

            this.doctor = doctor;

            // Assumes Data is a DoctorData; the `as` cast gives null otherwise and the next line
            // throws NullReferenceException.
            var data = doctor.Data as DoctorData;
            data.Exhausted += OnDoctorExhausted;
            data.RecoveryInvoked += OnDoctorRecoveryInvoked;
            data.Recovered += OnDoctorRecovered;
            data.AttachedToHolder += OnAttachedToHolder;

            if (!isListening)
            {
                NonPlayerCharacter.NPC.Attached += OnAttachedToRoom;
                isListening = true;
            }
        }

        /// <summary>
        /// Reacts only when the attaching data is this doctor's own, then reuses the room check
        /// with the data's parent NPC.
        /// </summary>
        private void OnAttachedToHolder(NPCData trigger)
        {
            if (trigger != doctor.Data)
            {
                return;
            }

            OnAttachedToRoom(trigger.Parent);
        }

        private void OnAttachedToRoom(NonPlayerCharacter.NPC trigger)
        {
            // NPC.Attached is static and fires for every NPC, so this comparison keeps other NPCs'
            // attachments from spawning pins here.
            if (doctor != trigger)
            {
                return;
            }

            SpawnRequiredPin();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The static event holds a reference to this handler, so it has to be removed
            // explicitly when the pin handler is destroyed.
            NonPlayerCharacter.NPC.Attached -= OnAttachedToRoom;

            StopListeningToDoctor();
        }

        private void StopListeningToDoctor()
        {
            // The cast to object makes this a plain reference check that skips Unity's overloaded
            // ==, so the data events are still unsubscribed when the doctor's GameObject has
            // already been destroyed.
            if ((object)doctor == null)
            {
                return;
            }

            var data = doctor.Data as DoctorData;
            data.Exhausted -= OnDoctorExhausted;
            data.RecoveryInvoked -= OnDoctorRecoveryInvoked;
            data.Recovered -= OnDoctorRecovered;
            data.AttachedToHolder -= OnAttachedToHolder;
        }

        private void SpawnRequiredPin()
        {
            // A doctor that is in no room gets no pin.
            if (doctor.CurrentRoom == null)
            {
                return;
            }

            var data = doctor.Data as DoctorData;

            // All three conditions must hold: for example, an exhausted doctor in a treatment room
            // who is waiting gets no Break pin.
            if (!doctor.CurrentRoom.Data.IsBreak && data.NeedsRecovery && !((data.Parent as NonPlayerCharacter.Doctor).IsWaiting))
            {
                SpawnPin(PinTypes.Break);
            }
        }

        protected override void Click()
        {
            // Assumes a pin is shown; currentPin is dereferenced without a null check.
            switch (currentPin.Type)
            {
                case PinTypes.Break:
                    // When no break room is returned, the doctor stays put, the pin remains and an
                    // information dialog shows the message key instead.
                    var breakRoom = HospitalController.Instance.GetBreakRoomForDoctor(doctor);

                    if (breakRoom != null)
                    {
                        // The doctor is moved into the break room before Recover is called; the
                        // pin is removed and the sound played only on this path.
                        doctor.AttachToRoom(breakRoom);

                        (doctor.Data as DoctorData).Recover();

                        DestroyCurrentPin();

                        SoundManager.Instance.InvokeSound(SoundManager.Sounds.BreakPinDisappears);
                    }
                    else
                    {
                        PelnoLor.UI.DialogContainer.Instance.Get<InformationDialog>().ShowMessage("message_doctorNoBreakRoom");
                    }

                    break;
                case PinTypes.Activity:
                    // Only the first open-ended ActivityProcess is collected; with none, the click
                    // does nothing.
                    var process = doctor.Data.Processor.OfType<Processes.ActivityProcess>().Where(p => p.IsOpenEnd).FirstOrDefault();

                    if (process == null)
                    {
                        return;
                    }

                    process.CollectActivity(PinTypes.Activity);

                    var particle = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/Effects/particle_DropTime"));
                    // Parenting with worldPositionStays false keeps the prefab's local offset
                    // relative to the doctor.
                    particle.transform.SetParent(doctor.transform, false);

                    break;
                case PinTypes.Enclosed:
                    // Takes the first process that is an ICollectable and can currently be
                    // collected.
                    var collectable = doctor.Data.Processor.Where(p => (p is Processes.ICollectable) && ((Processes.ICollectable)p).CanBeCollected).OfType<Processes.ICollectable>().FirstOrDefault();

                    if (collectable == null)
                    {
                        return;
                    }

                    collectable.Collect();

                    break;
            }
        }

        /// <summary>
        /// Subscribing and unsubscribing mirror each other: activity processes get activity events,
        /// collectables get Collected, and every process gets Started and Ended. A process that is
        /// several of these gets all matching handlers.
        /// </summary>
        protected override void ListenTo(Alvario.Modules.Processes.Process process, bool listen)
        {
            if (listen)
            {
                if (process is Processes.ActivityProcess)
                {
                    var activity = process as PelnoLor.Processes.ActivityProcess;
                    activity.ActivityEnded += OnActivityEnded;
                    activity.ActivityCollected += OnActivityCollected;
                }

                if (process is Processes.ICollectable)
                {
                    (process as Processes.ICollectable).Collected += OnCollectableProcessCollected;
                }

                process.Started += OnProcessStart;
                process.Ended += OnProcessEnd;
            }
            else
            {
                if (process is Processes.ActivityProcess)
                {
                    var activity = process as PelnoLor.Processes.ActivityProcess;

                    activity.ActivityEnded -= OnActivityEnded;
                    activity.ActivityCollected -= OnActivityCollected;
                }

                if (process is Processes.ICollectable)
                {
                    (process as Processes.ICollectable).Collected -= OnCollectableProcessCollected;
                }

                process.Started -= OnProcessStart;
                process.Ended -= OnProcessEnd;
            }
        }

        protected override void CustomizeSpawnedPin(PinTypes type)
        {
            // Activity pins get this handler through Setup, Enclosed pins only play a sound, and
            // Break pins need no customization.
            switch (type)
            {
                case PinTypes.Activity:
                    currentPin.Setup(this);
                    break;
                case PinTypes.Enclosed:
                    SoundManager.Instance.InvokeSound(SoundManager.Sounds.EnclosedPinAppears);
                    break;
            }
        }

        /// <summary>
        /// Left empty: the doctor's events are wired up in Setup instead.
        /// </summary>
        protected override void ListenToNPCs()
        {
        }

        #region Listeners

        private void OnActivityEnded(Alvario.Modules.Processes.Process p)
        {
            // Only a finished Recovery brings an Activity pin, and only when no pin is shown, so a
            // Break or Enclosed pin is never replaced here.
            if (!(p is Processes.Recovery))
            {
                return;
            }

            if (currentPin != null)
            {
                return;
            }

            SpawnPin(PinTypes.Activity);
        }

        private void OnActivityStarted(Alvario.Modules.Processes.Process p)
        {
            DestroyCurrentPin();
        }

        private void OnActivityCollected(Alvario.Modules.Processes.Process p)
        {
            // An Enclosed pin stays up when an activity is collected.
            if (currentPin is EnclosedPin)
            {
                return;
            }

            var pin = currentPin;

            if (pin != null && pin is ActivityPin)
            {
                (pin as ActivityPin).FireCollected();
            }

            DestroyCurrentPin();

            // The effect runs between this pin's RectTransform and the RectTransform found above
            // the RecoveryPanel ancestor; without one, no effect is generated.
            var source = this.GetComponentInAnchestor<RecoveryPanel>().GetComponentInAnchestor<RectTransform>();
            if (source == null)
            {
                return;
            }

            EffectLayer.Instance.Generate(3, EffectLayer.EffectTypes.RecoveryTime, GetComponent<RectTransform>(), source);
        }

        private void OnDoctorRecoveryInvoked(DoctorData data)
        {
            DestroyCurrentPin();
        }

        private void OnDoctorRecovered(DoctorData data)
        {
            DestroyCurrentPin();
        }

        private void OnDoctorExhausted(DoctorData data)
        {
            // Unlike SpawnRequiredPin, exhaustion spawns the Break pin without checking the room
            // or the waiting state.
            SpawnPin(PinTypes.Break);
        }

        private void OnProcessStart(Alvario.Modules.Processes.Process process)
        {
            if (process is Processes.Training)
            {
                DestroyCurrentPin();
            }
        }

        private void OnProcessEnd(Alvario.Modules.Processes.Process process)
        {
            if (process is Processes.ICollectable)
            {
                var collectable = process as Processes.ICollectable;

                // Only a Recovery that can still be collected brings an Enclosed pin; other
                // collectables end without one.
                if (process is Processes.Recovery && collectable.CanBeCollected)
                {
                    SpawnPin(PinTypes.Enclosed);
                }
            }
        }

        private void OnCollectableProcessCollected(Processes.ICollectable collectable)
        {
            DestroyCurrentPin();
        }

        #endregion

        private static class CameraOffset
        {
            private const float patientOffset = 2;
            private const float possibleDifferenceZoomedIn = 11;
            private const float possibleDifferenceZoomedOut = 28;
            private const float maximumYOffset = 0f;
            private const float defaultYOffset = 3.5f;

            private static float camY
            {
                get { return Camera.main.transform.position.y; }
            }

            public static Vector3 GetOffset(float patientY)
            {
                float possibleDifference = Mathf.Lerp(possibleDifferenceZoomedIn, possibleDifferenceZoomedOut, 1f - CameraControl.Instance.ZoomFactor);
                float difference = patientY - camY + patientOffset;
                // The height difference is clamped to at most one zoom-dependent range below zero,
                // so value stays between 0 and 1 and the offset between 3.5 and 0.
                float value = 1f + Mathf.Clamp(difference / possibleDifference, -1f, 0);

                Vector3 offset = new Vector3();
                offset.y = Mathf.Lerp(defaultYOffset, maximumYOffset, value);
                return offset;
            }
        }
    }
}
