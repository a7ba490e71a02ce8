/*
 * Shows one pin above a patient, decides what clicking it does, and keeps it placed relative to
 * the camera. Setup stores the patient's data and shows a Disease pin while no process runs.
 * Process events subscribed through ListenTo drive the pin: starting treatment or observation
 * clears it, ending them brings an Enclosed or Disease pin, and finished activity rounds bring
 * Bonus, Power, Activity or Enclosed pins. Click acts on the pin type: Disease starts room
 * assignment, activity-like pins collect time from the running ActivityProcess, and Enclosed
 * collects the finished process with effects and an ad counter. On every game tick, tutorial ticks
 * included, the pin's local position is recomputed from camera height and zoom.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Processes;
using NonPlayerCharacter;
using PelnoLor.Prototype;
using PelnoLor.Boosters;
using Tutorial;
using PelnoLor.UI;

namespace PelnoLor.Hospital.UI
{
    public class PatientPinHandler : PinHandler
    {
        private NonPlayerCharacter.PatientData patientData;
        /// <summary>
        /// Captured once in Awake and used as the base of every offset, so offsets are not added up
        /// over ticks.
        /// </summary>
        private Vector3 startPosition;

        public NonPlayerCharacter.PatientData PatientData
        {
            get { return patientData; }
        }

        public Disease PatientDisease
        {
            get { return patientData.Disease; }
        }

        protected override void Awake()
        {
            base.Awake();

            // Both tick events move the pin, so it follows the camera in normal play and during
            // tutorials; OnDestroy removes both.
            GameController.AfterTick += RefreshPosition;
            GameController.TutorialAfterTick += RefreshPosition;
            startPosition = transform.localPosition;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            GameController.AfterTick -= RefreshPosition;
            GameController.TutorialAfterTick -= RefreshPosition;
        }

        public void Setup(NonPlayerCharacter.PatientData patientData)
        {
            if (patientData == null)
            {
                throw new ArgumentNullException("patientData");
            }

            this.patientData = patientData;

            // Only an idle patient gets a Disease pin here; otherwise the pin comes from later
            // process events.
            if (this.patientData.Processor.Current == null)
            {
                SpawnPin(PinTypes.Disease);
            }

            ListenToNPCs();
        }

        private void RefreshPosition(float deltaTime)
        {
            // The offset is subtracted from the start position and computed from the parent's
            // world height, not the pin's own.
            transform.localPosition = startPosition - PatientPinHandler.CameraOffset.GetOffset(transform.parent.position.y);
        }

        private void OnPatientAssign()
        {
            if (patientData == null)
            {
                return;
            }

            // A patient already held by a treatment room is not sent into assignment again.
            if (patientData.Holder.Parent.IsTreatment)
            {
                return;
            }

            // Turns on room assignment for this patient first, then tells the patient NPC that
            // assignment started.
            HospitalRoom.Assign.Enable(patientData);
            patientData.Parent.FireAssignStart();
        }

        protected override void Click()
        {
            // Any exception thrown while handling the click is caught below and only logged as a
            // warning.
            try
            {
                if (currentPin == null)
                {
                    return;
                }

                // While an assignment is expected, only a Disease pin reacts, and not even that
                // when the NPC controller's Buffer is set.
                if (HospitalRoom.Assign.Expected && currentPin.Type != PinTypes.Disease)
                {
                    return;
                }
                if (HospitalRoom.Assign.Expected && NonPlayerCharacter.NPCController.Instance.Buffer != null)
                {
                    return;
                }

                switch (currentPin.Type)
                {
                    case PinTypes.Disease:
                        OnPatientAssign();
                        break;
                    case PinTypes.Activity:
                    case PinTypes.Power:
                    case PinTypes.Bonus:

                        // Power and Bonus pins first run their own OnClicked, then collect the
                        // running activity the same way as Activity pins; a Bonus pin also drops a
                        // particle on the patient.
                        if (currentPin != null && currentPin.Type == PinTypes.Power)
                        {
                            ((PowerPin)currentPin).OnClicked();
                        }
                        if (currentPin != null && currentPin.Type == PinTypes.Bonus)
                        {
                            ((BonusPin)currentPin).OnClicked();
                            var bonusParticle = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/Effects/particle_DropSC"));
                            bonusParticle.transform.SetParent(PatientData.Parent.transform, false);
                        }

                        // A VideoPin collects with PinTypes.Video instead of its own type.
                        if (currentPin is VideoPin)
                        {
                            var process = patientData.Processor.OfType<ActivityProcess>().Where(p => p.IsRunning).FirstOrDefault();

                            if (process == null)
                            {
                                break;
                            }

                            process.CollectActivity(PinTypes.Video);
                            SoundManager.Instance.InvokeSound(SoundManager.Sounds.ActivityOut);
                        }
                        else
                        {
                            var process = patientData.Processor.OfType<ActivityProcess>().Where(p => p.IsRunning).FirstOrDefault();

                            if (process == null)
                            {
                                break;
                            }

                            // The star effect appears only for a plain Activity pin while the Time
                            // booster is active.
                            if (BoosterController.Instance.HasActive(Boosts.Time) && currentPin.Type == PinTypes.Activity)
                            {
                                EffectFactory.Create(EffectFactory.Types.StarSimple, GetComponent<RectTransform>(), Vector3.one * 0.2f, Vector3.zero);
                            }

                            // Passes the current pin's type, or Activity if the pin is gone by
                            // now.
                            process.CollectActivity(currentPin != null ? currentPin.Type : PinTypes.Activity);
                            SoundManager.Instance.InvokeSound(SoundManager.Sounds.ActivityOut);
                            var particle = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/Effects/particle_DropTime"));
                            particle.transform.SetParent(PatientData.Parent.transform, false);
                        }

                        break;
                    case PinTypes.Enclosed:

                        // Prefers a process that can be collected now; otherwise falls back to a
                        // Treatment that has started and ended, calling SetUncollected on it
                        // first. When nothing is found, an exception is thrown and logged by the
                        // catch below.
                        var collectable = patientData.Processor.Where(p => (p is Processes.ICollectable) && ((Processes.ICollectable)p).CanBeCollected).OfType<Processes.ICollectable>().FirstOrDefault();

                        if (collectable == null)
                        {
                            collectable = patientData.Processor.Where(p => (p is Processes.Treatment) && (p.HasEnded) && (p.HasStarted)).FirstOrDefault() as Processes.ICollectable;

                            (collectable as Treatment).SetUncollected();

                            if (collectable == null)
                            {
                                throw new System.Exception("UNABLE TO FIND collectable PROCESS!");
                            }
                        }

                        if (collectable is Treatment)
                        {
                            if (BoosterController.Instance.HasActive(Boosts.Money))
                            {
                                EffectFactory.Create(EffectFactory.Types.StarSimple, GetComponent<RectTransform>(), Vector3.one * 0.2f, Vector3.zero);
                            }

                            // The saved counter grows by one per collected Treatment, and ShowAds
                            // is called once it reaches GlobalConstants.AdCounter; this method
                            // doesn't reset it.
                            SaveHandler.Module.Set("AdCounter", SaveHandler.Module.Get<int>("AdCounter", 0) + 1);

                            if (SaveHandler.Module.Get<int>("AdCounter", 0) >= GlobalConstants.AdCounter)
                            {
                                GameController.Instance.ShowAds();
                            }

                            var particle = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/Effects/particle_DropXp"));
                            particle.transform.SetParent(PatientData.Parent.transform, false);
                        }

                        // Every Enclosed collection drops this particle; Treatments add the
                        // particle above as well.
                        var particleSc = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/Effects/particle_DropSC"));
                        particleSc.transform.SetParent(PatientData.Parent.transform, false);

                        // Collect fires Collected, which OnCollectableProcessCollected answers by
                        // clearing or replacing the pin and saving.
                        collectable.Collect();
                        SoundManager.Instance.InvokeSound(SoundManager.Sounds.EnclosedPinDisappears);

                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("PatientPinHandler.Click : exception(" + e.Message + ")");
            }
        }

        protected override void CustomizeSpawnedPin(PinTypes type)
        {
            switch (type)
            {
                case PinTypes.Disease:
                    currentPin.Setup(patientData);
                    break;
                case PinTypes.Activity:
                    currentPin.Setup(this);
                    break;
                case PinTypes.Power:
                    if (BoosterController.Instance.HasActive(Boosts.PowerPin))
                    {
                        EffectFactory.Create(EffectFactory.Types.StarSimple, GetComponent<RectTransform>(), Vector3.one * 0.2f, Vector3.zero);
                    }
                    currentPin.Setup(this);
                    // The first Power pin shown before the power-pin tutorial has run, with no
                    // other power-pin patient available, turns off room swap, renames the
                    // patient's GameObject to "PowerPinPatient" and starts the tutorial unless one
                    // is active.
                    if (!Tutorial.Controller.Instance.HasPlayed(Tutorial.Tutorials.PowerPin) && (!NonPlayerCharacter.NPCController.Instance.IsPowerPinPatientAvailable()))
                    {
                        // Turn off Room Swap
                        if (HospitalRoom.Swap.IsEnabled)
                        {
                            HospitalRoom.Swap.Disable();
                        }

                        this.PatientData.Parent.name = "PowerPinPatient";

                        if (!Tutorial.Controller.Instance.IsActive)
                        {
                            Tutorial.TutorialChecker.InvokeTutorial(); 
                        }
                    }
                    break;
                case PinTypes.Enclosed:
                    SoundManager.Instance.InvokeSound(SoundManager.Sounds.EnclosedPinAppears);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mirrors subscribing and unsubscribing: activity processes get activity events,
        /// collectables get Collected, and every process gets Started and Ended.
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

        protected override void ListenToNPCs()
        {
            if (!ShallListenToNPCs())
            {
                return;
            }
        }

        #region Listeners

        private void OnProcessStart(Alvario.Modules.Processes.Process process)
        {
            // Starting a treatment or an observation clears whatever pin is shown.
            if (process is Processes.Treatment || process is Processes.Observation)
            {
                DestroyCurrentPin();
            }
        }

        private void OnProcessEnd(Alvario.Modules.Processes.Process process)
        {
            if (process is Processes.ICollectable)
            {
                var collectable = process as Processes.ICollectable;

                // A finished Observation shows an Enclosed pin if it can be collected and a
                // Disease pin otherwise; a finished Treatment always shows Enclosed, and other
                // collectables show nothing.
                if (process is Processes.Observation)
                {
                    if (collectable.CanBeCollected)
                    {
                        SpawnPin(PinTypes.Enclosed);
                    }
                    else
                    {
                        SpawnPin(PinTypes.Disease);
                    }
                }
                else if (process is Processes.Treatment)
                {
                    SpawnPin(PinTypes.Enclosed);
                }
            }
        }

        private void OnCollectableProcessCollected(Processes.ICollectable collectable)
        {
            // Collecting a Treatment removes the pin and plays 5 "softcurrency" effects plus as
            // many experience effects as the CollectedTreatment constant.
            if (collectable is Processes.Treatment)
            {
                DestroyCurrentPin();
                EffectLayer.Instance.Generate(5, "softcurrency", GetComponent<RectTransform>(), null);
                EffectLayer.Instance.Generate((int)Prototype.Constants.Instance.Get("CollectedTreatment"),
                                              EffectLayer.EffectTypes.Experience, GetComponent<RectTransform>(), null);
            }

            if (collectable is Processes.Observation)
            {
                // Collecting an Observation swaps the pin back to Disease so the patient can be
                // assigned again.
                DestroyCurrentPin();
                SpawnPin(PinTypes.Disease);
            }

            // Saves after every collected process, whatever its type.
            SaveHandler.Module.Save("OnCollectableProcessCollected");
        }

        private void OnActivityEnded(Alvario.Modules.Processes.Process p)
        {
            // An already shown pin is never replaced when an activity round ends.
            if (currentPin != null)
            {
                return;
            }

            // An activity that has stopped running brings an Enclosed pin; one still running
            // brings the next activity-style pin.
            if (!p.IsRunning)
            {
                SpawnPin(PinTypes.Enclosed);
            }
            else
            {
                float probability = UnityEngine.Random.Range(0f, 1f);
                // For example, a probability of 0.1 plus a booster impact of 0.05 gives 0.15, so a
                // roll of 0.12 brings a Power pin in a treatment room.
                float powerPinProbability = Constants.Instance.Get("PowerPinProbability");

                if (BoosterController.Instance.HasActive(Boosts.PowerPin))
                {
                    powerPinProbability += Constants.Instance.Get(Boosts.PowerPin.ToString() + "BoostImpact");
                }

                // If reading the holder room throws, the warning is logged and no pin is spawned.
                try
                {
                    // Special treatment rooms always get a Bonus pin, before any Power roll.
                    if (PatientData.Holder.Parent.IsSpecialTreatment)
                    {
                        SpawnPin(PinTypes.Bonus);
                    }
                    else if (!Tutorial.Controller.Instance.IsActive && probability < powerPinProbability && PatientData.Holder.Parent.IsTreatment)
                    {
                        SpawnPin(PinTypes.Power);
                    }
                    else
                    {
                        SpawnPin(PinTypes.Activity);
                    }
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogWarning("[PatientPinHandler.OnActivityEnded unable to read PatientData.Holder (" + ex.Message + ")]");
                }
            }
        }

        private void OnActivityCollected(Alvario.Modules.Processes.Process p)
        {
            // An Enclosed pin stays up when an activity is collected.
            if (currentPin is EnclosedPin)
            {
                return;
            }

            var pin = currentPin;

            // Only plain ActivityPins fire Collected; Power and Bonus pins, though derived from
            // ActivityPin, are skipped.
            if (pin != null && pin is ActivityPin && !(pin is PowerPin) && !(pin is BonusPin))
            {
                (pin as ActivityPin).FireCollected();
            }

            DestroyCurrentPin();

            RectTransform anchestor;

            // The effect's target depends on the room: above the TreatmentPanel for treatment
            // rooms, the slot's "panel_Disease" for observation rooms; other rooms or failed
            // lookups end without an effect.
            if (PatientData.Parent.CurrentRoom.Data.IsTreatment)
            {
                try
                {
                    anchestor = PatientData.Parent.CurrentRoom.GetComponentInAnchestor<TreatmentPanel>().GetComponentInAnchestor<RectTransform>();
                }
                catch
                {
                    return;
                }
            }
            else if (PatientData.Parent.CurrentRoom.Data.IsObservation)
            {
                try
                {
                    // The slot panel name is built from the patient's slot, for example slot 2
                    // gives "panel_Slot2".
                    anchestor = PatientData.Parent.CurrentRoom.GetComponentInAnchestorsByName<LayoutElement>(string.Format("panel_Slot{0}", PatientData.Slot.ToString()))
                                                              .GetComponentInAnchestorsByName<RectTransform>("panel_Disease");
                }
                catch
                {
                    return;
                }
            }
            else
            {
                return;
            }

            EffectLayer.Instance.Generate(3, EffectLayer.EffectTypes.TreatmentTime, GetComponent<RectTransform>(), anchestor);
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
                // ZoomFactor 1 gives a range of 11 and ZoomFactor 0 gives 28.
                float possibleDifference = Mathf.Lerp(possibleDifferenceZoomedIn, possibleDifferenceZoomedOut, 1f - CameraControl.Instance.ZoomFactor);
                float difference = patientY - camY + patientOffset;
                // Example: patient at y 0, camera at y 10, ZoomFactor 1 gives difference -8, ratio
                // about -0.727, value 0.273, so y is about 3.5 × 0.727 × 1.75 ≈ 4.45. A patient at
                // or above two units below the camera gets value 1 and no offset.
                float value = 1f + Mathf.Clamp(difference / possibleDifference, -1f, 0);
                
                var offset = new Vector3();

                offset.y = Mathf.Lerp(defaultYOffset, maximumYOffset, value) * 1.75f;
                // Depth follows the vertical offset at a fixed 6.25 ratio, about 27.8 in the
                // example above.
                offset.z = offset.y * 6.25f;

                return offset;
            }
        }
    }
}
