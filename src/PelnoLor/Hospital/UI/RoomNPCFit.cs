/*
 * Drives a per-room overlay that tints while an NPC is being assigned, showing whether and how
 * well the NPC fits that room. Each instance registers with the shared RoomNPCFitter on Awake.
 * During an assignment the fitter opens it, calls RefreshFitQuality or SetCanBeReleasedOver to
 * pick a target colour, and calls Disable when the assignment ends. The game tick lerps the Image
 * colour toward that target while open, or fades it out while closed. SetMarked overrides the
 * target for the room under consideration, and the first successful tick inspects the parent room
 * and destroys the overlay in a lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NonPlayerCharacter;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI
{
    public class RoomNPCFit : PelnoLor.UI.UIItem, PelnoLor.UI.IOpenClose
    {
        /// <summary>
        /// The three fit tints share alpha 191 of 255, so the room stays partly visible beneath
        /// them.
        /// </summary>
        private static readonly Color32 bestColor =          new Color32( 105, 206, 114, 191);
        private static readonly Color32 goodColor =          new Color32( 218, 160,  58, 191);
        private static readonly Color32 unableColor =        new Color32( 114,   0,   0, 191);
        private static readonly Color   enabledColor =       new Color(1.0f, 1.0f, 1.0f, 0.75f);
        private static readonly Color   disabledColor =      new Color(0.0f, 0.0f, 0.0f, 0.8f);
        private static readonly Color   enabledTransparent = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        private static readonly Color   disabledTransparent =new Color(0.0f, 0.0f, 0.0f, 0.0f);
        private static readonly Color32 blinkColor =         new Color32( 163, 255, 183, 255 );

        /// <summary>
        /// Maps each quality to the target colour used when the NPC may be released here. Every
        /// FitQuality value has an entry, so the lookup in SetCanBeReleasedOver cannot miss.
        /// </summary>
        private static Dictionary<FitQuality, Color> fitColor
            = new Dictionary<FitQuality, Color>() {
                { FitQuality.enabled, enabledColor },
                { FitQuality.good, goodColor },
                { FitQuality.best, bestColor }
            };

        /// <summary>
        /// Ordered from weakest to strongest fit; enabled means the room is allowed but not
        /// preferred.
        /// </summary>
        public enum FitQuality
        {
            enabled,
            good,
            best
        }
        // ---

        private const float lerpSpeed = 0.2f;

        private UnityEngine.UI.Image img;
        /// <summary>
        /// Target colour the overlay is lerped toward on each tick; set by SetCanBeReleasedOver,
        /// SetMarked and Disable.
        /// </summary>
        private Color desiredColor;
        /// <summary>
        /// Stays false until the parent room has been inspected once without an exception.
        /// </summary>
        private bool hasChecked;
        private bool marked;

        // ---
        public bool IsOpen { get; private set; }
        public bool CanBeReleasedOver { get; private set; }
        public bool IsInvestiveCareUnit { get; private set; }
        public bool IsMarked
        {
            get { return marked; }
            set { marked = value; }
        }
        public FitQuality Quality { get; private set; }

        // ---

        protected override void Awake()
        {
            base.Awake();

            img = GetComponent<UnityEngine.UI.Image>();

            IsOpen = true; // HACK: else close() won't do anything
            Close();

            // Starts fully transparent, so nothing shows until an assignment opens the overlay.
            desiredColor = disabledTransparent;
            img.color = disabledTransparent;

            // Both the normal and the tutorial tick drive the colour animation, so the overlay
            // animates in either mode.
            GameController.AfterTick += Tick;
            GameController.TutorialAfterTick += Tick;

            // Registering makes the fitter include this overlay in every later assignment.
            RoomNPCFitter.Instance.Register(this);
        }

        private void OnDestroy() {
            GameController.AfterTick -= Tick;
            GameController.TutorialAfterTick -= Tick;

            // Unregistering keeps the fitter from updating a destroyed overlay on the next
            // assignment.
            RoomNPCFitter.Instance.Unregister(this);
        }

        public void Close()
        {
            if (IsOpen)
            {
                IsOpen = false;
            }
        }

        public void Open()
        {
            if (!IsOpen)
            {
                IsOpen = true;
            }
        }

        /// <summary>
        /// Controls whether a NPC can be put in this room.
        /// </summary>
        public void SetCanBeReleasedOver(bool canBeReleasedOver, FitQuality quality = FitQuality.enabled)
        {
            // The quality is stored even when release is refused, so a later read of Quality
            // returns the value passed in.
            CanBeReleasedOver = canBeReleasedOver;
            desiredColor = canBeReleasedOver ? fitColor[quality] : disabledColor;
            Quality = quality;
        }

        // --- update overlay color (animated)
        private void Tick(float deltaTime)
        {
            // Runs only on the first pass to resolve the parent room. If anything throws,
            // hasChecked stays false and the next tick retries, and no colour is animated on that
            // pass.
            if (!hasChecked)
            {
                try
                {
                    var room = this.GetComponentInParent<Room>();
                    if (room == null)
                    {
                        hasChecked = true;
                        return;
                    }

                    IsInvestiveCareUnit = room.Parent.Data.IsIntensiveCareUnit;

                    if (room.Parent.Data.IsLobby)
                    {
                        // Lobby rooms get no fit overlay; the object is destroyed and its
                        // OnDestroy unregisters it from the fitter.
                        Destroy(gameObject);
                    }

                    hasChecked = true;
                }
                catch (System.Exception)
                {
                }
            }
            else if (IsOpen)
            {
                // Unity's Color equality tolerates tiny differences, so repeated 0.2 lerps
                // eventually count as having reached the target, and a best-fit overlay then
                // receives a new target.
                if (Quality == FitQuality.best &&
                    img.color == desiredColor)
                {
                    desiredColor = desiredColor.Equals(bestColor)
                        ? blinkColor : (Color) bestColor;
                }

                // Moves a fifth of the remaining distance each tick. For example, alpha 0 heading
                // to 0.75 becomes 0.15, then 0.27, then 0.366, so the fade eases out rather than
                // running linearly.
                img.color = Color.Lerp(img.color, desiredColor, lerpSpeed);
            }
            else
            {
                // While closed, the colour fades toward white at zero alpha regardless of the last
                // target.
                img.color = Color.Lerp(img.color, enabledTransparent, lerpSpeed);
            }
        }

        // ---
        public void SetMarked(bool marked = true)
        {
            IsMarked = marked;

            if (IsMarked)
            {
                // Marking ignores Quality: a releasable room shows the best tint and a refused one
                // shows the unable tint.
                desiredColor = CanBeReleasedOver ? bestColor : unableColor;
            }
            else
            {
                // Unmarking restores the plain enabled or disabled tint, not the quality colour
                // chosen earlier.
                desiredColor = CanBeReleasedOver ? enabledColor : disabledColor;
            }
        }

        public void Disable(NPC npc)
        {
            // Snaps straight to transparent instead of fading, and closing stops the tick from
            // lerping back toward a fit colour.
            desiredColor = disabledTransparent;
            img.color = disabledTransparent;
            Close(); // remove fits
        }

        /// <summary>
        /// Sets this overlay's quality for the NPC being assigned. The fitter calls it only for
        /// rooms the NPC fits, and only when a parent Room exists. Other NPC kinds change nothing
        /// here, so Quality keeps its previous value.
        /// </summary>
        public void RefreshFitQuality(NPC npc)
        {
            if (npc is NonPlayerCharacter.Doctor)
            {
                var data = npc.Data as DoctorData;

                // find most competent specification
                var validSpecs = data.Specifications.Where(s => s.Level > 0)
                    .OrderByDescending(s => s.Level);
                var highestLevelSpec = validSpecs.FirstOrDefault();

                // binary fit
                if (highestLevelSpec != null)
                {
                    int maxAchievableLevel = highestLevelSpec.Level;
                    var roomId = GetComponentInParent<Room>().Parent.Data.RoomId;
                    var roomSpec = validSpecs.Where(s => s.Type == roomId)
                        .FirstOrDefault();

                    // is the room the best over available
                    if (roomSpec != null)
                    {
                        if (roomSpec.Level == maxAchievableLevel)
                        {
                            SetCanBeReleasedOver(true, FitQuality.best);
                        }
                        else
                        {
                            SetCanBeReleasedOver(true, FitQuality.good);
                        }

                        return; // end with attendable room
                    }
                }

                // does not fit at all
                SetCanBeReleasedOver(true, FitQuality.enabled);
            }
            else if (npc is NonPlayerCharacter.Patient)
            {
                var data = npc.Data as PatientData;
                var hRoom = GetComponentInParent<Room>().Parent;

                if (hRoom.Data.IsSpecialTreatment) //PREOP or TREATMENT
                {
                    SetCanBeReleasedOver(true, FitQuality.best);
                }
                else if (hRoom.Data.IsWaiting || hRoom.Data.IsObservation)
                {
                    SetCanBeReleasedOver(true, FitQuality.enabled); // all waiting rooms equally fit
                }
                else if (hRoom.Data.Holder.Slots.Contains<DoctorData>()) // doc side
                {
                    DoctorData doc = hRoom.Data.Holder.Slots.First<DoctorData>();
                    if (doc.IsRecovered)
                    {
                        SetCanBeReleasedOver(true, FitQuality.best);
                    }
                    else
                    {
                        SetCanBeReleasedOver(true, FitQuality.good);
                    }
                } 
                else
                {
                    SetCanBeReleasedOver(true, FitQuality.good);
                }
            }
        }
    }
}
