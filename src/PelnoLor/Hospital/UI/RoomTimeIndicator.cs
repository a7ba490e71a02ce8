/*
 * Radial progress indicator over a room. It fades in when that room's doctor starts an animation
 * path in the room and fills with the doctor's normalized animation time. AttachToRoom binds it to
 * a room and follows holder changes to find the doctor, and NPC.PathStarted for that doctor
 * triggers the fade-in. Update advances a fade timer, sets the CanvasGroup alpha from it and
 * updates the fill. Once the value reaches 1 it starts a fade-out and deactivates the object when
 * the timer drops below zero. FadedIn and FadedOut are raised when a fade starts, not when it
 * ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI
{
    using NonPlayerCharacter;
    using Processes;
    using System.Linq;

    [ExecuteInEditMode]
    public class RoomTimeIndicator : PelnoLor.UI.UIItem
    {
        #region delegates
        public delegate void RoomTimeIndicatorCallback();
        #endregion

        #region fields
        protected const float fadeDuration = .25f;
        /// <summary>
        /// Runs between 0 and fadeDuration; alpha is fadeTimer / fadeDuration, so 0.125 gives half
        /// opacity.
        /// </summary>
        protected float fadeTimer;
        protected bool fadeIn;

        protected HospitalRoom room;

        [SerializeField]
        [Range(0, 1)]
        protected float value;

        [SerializeField]
        protected Image fillControler;

        protected Doctor myDoctor;
        #endregion

        #region events
        public event RoomTimeIndicatorCallback FadedIn;
        public event RoomTimeIndicatorCallback FadedOut;
        #endregion

        #region properties

        public float Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = Mathf.Clamp01(value);
                // Calling Update applies the new value at once, and it also advances the fade
                // timer by another Time.deltaTime.
                this.Update();
            }
        }
        #endregion

        protected override void Awake()
        {
            base.Awake();
            
            NPC.PathStarted += this.OnAnimationPathStarted;
        }

        private void OnDestroy()
        {
            NPC.PathStarted -= this.OnAnimationPathStarted;
            if (this.room != null)
            {
                this.room.Holder.HasChanged -= this.OnHolderHasChanged;
            }
        }

        private void Update()
        {
            if (this.fadeIn && this.fadeTimer < fadeDuration)
            {
                // The fade-in stops adding once the timer reaches fadeDuration, but it can
                // overshoot by one frame's delta.
                this.fadeTimer += Time.deltaTime;
            }
            else if (!this.fadeIn && this.fadeTimer > 0f)
            {
                this.fadeTimer -= Time.deltaTime;

                // The object is deactivated only after the timer passes below zero, which also
                // stops Update until Fade(true) reactivates it.
                if (this.fadeTimer < 0f)
                {
                    this.gameObject.SetActive(false);
                    return;
                }
            }

            this.GetComponent<CanvasGroup>().alpha = fadeTimer / fadeDuration;

            if (this.myDoctor != null)
            {
                // While a doctor is known, the value follows its animation time each frame and
                // overrides any value set through Value.
                this.value = myDoctor.NormalizedAnimationTime;
            }

            if (this.fillControler == null)
            {
                // Falls back to the first child Image with a Radial360 fill when none is assigned
                // in the inspector.
                this.fillControler = GetComponentsInChildren<Image>(true).Where(i => i.fillMethod == Image.FillMethod.Radial360).FirstOrDefault();
            }
            this.fillControler.fillAmount = this.value;
            
            // The fadeIn check means a full bar starts one fade-out, not one on every frame.
            if (value >= 1f)
            {
                if (this.fadeIn)
                {
                   this.Fade(false);
                }
            }
        }

        public virtual void AttachToRoom(HospitalRoom room)
        {
            this.transform.SetAsFirstSibling();
            this.room = room;
            room.Holder.HasChanged += this.OnHolderHasChanged;
            // Starts hidden until the doctor's path starts.
            this.gameObject.SetActive(false);
        }

        protected virtual void OnHolderHasChanged()
        {
            DoctorData doc = this.room.Holder.Slots.First<DoctorData>();

            // With no doctor in the slots, the previous myDoctor is kept.
            if (doc == null) return;

            myDoctor = doc.Parent as Doctor;
        }

        protected void OnAnimationPathStarted(NPC npc)
        {
            if (!npc.Equals(myDoctor)) return;

            // Fades in only when the doctor's current room is this room.
            if (this.room.Equals(npc.CurrentRoom))
            {
                this.Fade(true);
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.WalkingDoctor, 0f, false);
            }
        }

        protected void Fade(bool fade)
        {
            if (fade)
            {
                // Fading out leaves the object active, so Update can run the fade down and
                // deactivate the object at the end.
                this.gameObject.SetActive(fade);
            }
            this.fadeIn = fade;
            if (this.fadeIn)
            {
                if (this.FadedIn != null)
                {
                    this.FadedIn();
                }
            }
            else
            {
                if (this.FadedOut != null)
                {
                    this.FadedOut();
                }
            }
        }
    }
}
