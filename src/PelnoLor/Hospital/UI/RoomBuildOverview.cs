/*
 * Build-progress panel for a room: shows the translated room name, the remaining time and a
 * slider, plus a button for skipping the build. Room calls AddSkipTime first, SetTime while
 * building and Clear once the build is ready. A click on a built room goes to the room's pin
 * handler; otherwise it offers a paid skip through the time skip dialog. isListeningToDialog
 * tracks the BoughtTimeSkip subscription so that it is removed when a TimeSkipDialog closes.
 */
using System;
using PelnoLor.Language;
using PelnoLor.UI;
using UnityEngine.UI;
using UnityEngine;

namespace PelnoLor.Hospital.UI
{
    public class RoomBuildOverview : UIItem
    {
        HospitalRoom room;
        public Text Name;
        public Text Time;
        
        Slider slider;
        Price currentPrice;
        /// <summary>
        /// True between subscribing OnSkipped in Click and the next time a TimeSkipDialog closes.
        /// </summary>
        bool isListeningToDialog;

        protected override void Awake()
        {
            base.Awake();
            
            if (slider == null)
            {
                slider = this.GetComponentInAnchestorsByName<Slider>("Slider");
            }
            
            // Closed is reached through the type, so OnDestroy removes this handler.
            Dialog.Closed += OnClosed;
        }

        public void AddSkipTime(HospitalRoom parent)
        {
            // Adds a listener on each call, so this is expected to be called once per panel.
            GetComponentInChildren<Button>().onClick.AddListener(Click);
            Name.text = LanguageLoader.Instance.GetTranslation(parent.Entry.Name);
            room = parent;
        }

        /// <summary>
        /// The caller passes the remaining fraction as the slider value.
        /// </summary>
        public void SetTime(string formattedTime, float formattedValue)
        {
            Time.text = formattedTime;
            slider.value = formattedValue;
        }

        public void Clear()
        {
            this.GetComponentInAnchestorsByName<RectTransform>("panel_Time").gameObject.SetActive(false);
            // Tints the panel to mark that the build is ready.
            GetComponent<Image>().color = new Color32(247, 240, 128, 150);

            if (this.GetComponentInAnchestorsByName<ParticleSystem>("particle_BuildReady") == null)
            {
                GameObject particleBuildReady = Instantiate(PrefabResources.Instance.Get("Prefabs/Effects/particle_BuildReady"));
                // Dropping "(Clone)" lets the lookups by name find this particle, which keeps
                // Clear from adding a second one and lets Click remove it.
                particleBuildReady.name = particleBuildReady.name.Replace("(Clone)", string.Empty);
                particleBuildReady.transform.SetParent(transform, false);
            }
            SoundManager.Instance.InvokeSound(SoundManager.Sounds.OnRoomReady);
        }

        private void Click()
        {
            // Clicks are ignored in swap mode; a pending assignment is cancelled instead of
            // acting, and any open dialog blocks the click.
            if (HospitalRoom.Swap.IsEnabled)
            {
                return;
            }

            if (HospitalRoom.Assign.Expected)
            {
                HospitalRoom.Assign.Disable(false);
                return;
            }

            if (DialogContainer.Instance.GetOpenedDialog())
            {
                return;
            }

            // Once the room is built, the button acts as the room's pin and removes the ready
            // particle.
            if (room.Data.Builded)
            {
                RoomPinHandler handler = room.GetComponentInChildren<RoomPinHandler>(true);
                handler.PerformClick();

                if (this.GetComponentInAnchestorsByName<ParticleSystem>("particle_BuildReady") != null)
                {
                    Destroy(this.GetComponentInAnchestorsByName<ParticleSystem>("particle_BuildReady").gameObject);
                }

                return;
            }

            // The skip price is based on the remaining build time; if the player cannot afford it,
            // an information dialog reports the shortfall.
            currentPrice = GameUtility.GetPriceForRemainingTime(room.Data.RemainingTime, GameUtility.SkipTimeModifier.SkipTimeBuild);
            if (!currentPrice.CanBeBought)
            {
                DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(currentPrice);

                return;
            }

            TimeSkipDialog timeSkipDialog = DialogContainer.Instance.Get("dialog_TimeSkip") as TimeSkipDialog;
            if (timeSkipDialog != null)
            {
                // This subscription stays until OnClosed removes it when a TimeSkipDialog closes.
                timeSkipDialog.BoughtTimeSkip += OnSkipped;
                timeSkipDialog.Setup(TimeSkipDialog.Types.Room, currentPrice);
            }

            isListeningToDialog = true;
        }

        private void OnSkipped()
        {
            // Buying the skip ends the build immediately through the room's data.
            room.Data.BuildEnd();
        }

        private void OnDestroy()
        {
            Dialog.Closed -= OnClosed;
        }

        private void OnClosed(Dialog trigger)
        {
            if (!isListeningToDialog)
            {
                return;
            }

            // Closing any other dialog keeps the skip subscription in place.
            if (!(trigger is TimeSkipDialog))
            {
                return;
            }

            TimeSkipDialog dialog = DialogContainer.Instance.Get("dialog_TimeSkip") as TimeSkipDialog;
            dialog.BoughtTimeSkip -= OnSkipped;
            isListeningToDialog = false;
        }
    }
}
