/*
 * Builds the burger menu's column of buttons and animates it between a collapsed and an expanded
 * layout. Awake creates one button per Buttons value from prefabs and wires each click to the
 * ancestor MainMenuButton. It also subscribes to game events that either toggle hint badges or
 * rebuild the layout. RefreshButtons picks the available buttons, precomputes their expanded
 * positions and snaps everything closed. Open and Close only set a mode and restart the timer, and
 * Update does the per-frame interpolation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Language;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    /// <summary>
    /// Handles the main menu, which is expanded upwards upon pressing
    /// the Burger Button in the HUD.
    /// </summary>
    [System.Serializable]
    public class MainMenuPanel : UIItem, IOpenClose
    {
        public bool IsOpen { get; private set; }

        private const string path = "Prefabs/UI/HUD/Buttons/btn_";

        private enum Modes
        {
            Opening,
            Closing
        }

        private Modes mode;
        private bool animate;
        private float timer;
        private const float maxTimer = 0.3f;
        /// <summary>
        /// Added after every stacked button; being negative, neighbouring buttons overlap by 2
        /// units.
        /// </summary>
        private float padding = -2f;

        private enum Buttons
        {
            Build,
            Doctors,
            Inventory,
            MedicineShop,
            Career,
            Settings
        }

        private class ButtonInformation
        {
            public ButtonInformation(Buttons type, RectTransform btn)
            {
                this.Type = type;
                this.Button = btn;
            }

            public Buttons Type { get; private set; }

            public RectTransform Button { get; private set; }
            public Vector2 Open { get; set; }

            /// <summary>
            /// Every button collapses to the anchored origin, so when closed all buttons sit on one
            /// point.
            /// </summary>
            public Vector2 Close
            {
                get
                {
                    return Vector2.zero;
                }
            }
        }

        private readonly List<ButtonInformation> buttons = new List<ButtonInformation>();

        protected override void Awake()
        {
            base.Awake();

            var panelButtons = this.GetComponentInAnchestorsByName<RectTransform>("panel_ButtonContainer");
            var hudBurgerButton = this.GetComponentInAnchestor<MainMenuButton>();

            // Values are walked in reverse and each new button becomes the first sibling. The
            // hierarchy therefore ends in enum order (Build first), while the buttons list is
            // reversed (Settings first), which is the order RefreshButtons stacks them from the
            // bottom.
            foreach (var v in Enum.GetValues(typeof(Buttons)).OfType<Buttons>().Reverse())
            {
                var btn = Instantiate(PrefabResources.Instance.Get(path + v));
                btn.name = btn.name.Replace("(Clone)", string.Empty);
                btn.transform.SetParent(panelButtons);
                btn.transform.localScale = Vector3.one;
                btn.transform.SetAsFirstSibling();
                (btn.transform as RectTransform).anchoredPosition = Vector3.zero;
                // Taken per iteration so each click handler sends its own button name, the prefab
                // name without "(Clone)".
                var command = btn.name;
                btn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    hudBurgerButton.OnButtonPress(command);
                });
                buttons.Add(new ButtonInformation(v, btn.transform as RectTransform));
            }

            RefreshButtons();

            GameLogger.AchievementCanBeCollected += ShowAchievementHint;
            GameLogger.CheckAchievements();

            NonPlayerCharacter.DoctorData.TrainingEnded += OnTrainedDoctor;

            // Opening the doctors or career dialog clears that button's hint, and through ShowHint
            // also the hint on btn_MainMenu.
            Dialog.Opened += delegate(Dialog trigger)
            {
                if (trigger is DoctorsDialog)
                {
                    ShowHint("btn_Doctors", false);
                }
                else if (trigger is CareerDialog)
                {
                    ShowHint("btn_Career", false);
                }
            };

            // After the career dialog closes, its hint returns only if an achievement is still
            // collectable.
            Dialog.Closed += delegate(Dialog trigger)
            {
                if (trigger is CareerDialog)
                {
                    ShowHint("btn_Career", GameLogger.IsAchievementCollectable);
                }
            };

            HospitalController.Instance.Active.CreatedRoom += OnBuiltRoom;
        }

        private void ShowAchievementHint()
        {
            ShowHint("btn_Career");
        }

        /// <summary>
        /// Stacks only the available buttons upwards from the panel's vertical centre. Example:
        /// panel height 100, padding -2 and two 40-high buttons. y starts at 48, the first button
        /// gets open.y 68 and y becomes 86, and the second gets open.y 106. Hidden buttons keep
        /// their old Open value and take no space.
        /// </summary>
        public void RefreshButtons()
        {
            float y = Transform.rect.height * 0.5f;
            y += padding;

            Vector2 open = new Vector2();
            bool active;

            foreach (ButtonInformation data in buttons)
            {
                active = IsAvailable(data.Type);
                data.Button.gameObject.SetActive(active);

                if (active == true)
                {
                    open.y = y + (data.Button.rect.height * 0.5f);
                    data.Open = open;
                    y += data.Button.rect.height;
                    y += this.padding;
                }
            }

            // Every button, visible or not, is snapped collapsed and any running animation stops,
            // so the menu is always closed after a refresh.
            this.buttons.ForEach(delegate(ButtonInformation b)
            {
                b.Button.anchoredPosition = b.Close;
            });

            this.IsOpen = false;
            this.animate = false;
        }

        private void Update()
        {
            if (!animate)
            {
                return;
            }

            timer += Time.deltaTime;
            // The frame on which the timer passes maxTimer is still drawn; after it the animation
            // stops until Open or Close restarts it.
            animate = timer <= maxTimer;

            foreach (ButtonInformation data in buttons)
            {
                if (mode == Modes.Opening)
                {
                    // Back easing through LerpUnclamped lets buttons overshoot their target
                    // briefly before settling.
                    data.Button.anchoredPosition = Vector2.LerpUnclamped(data.Close, data.Open, Easings.EaseOut(timer / maxTimer, EasingTypes.Back, 1.70158f, maxTimer));
                }
                else if (mode == Modes.Closing)
                {
                    data.Button.anchoredPosition = Vector2.LerpUnclamped(data.Open, data.Close, Easings.EaseIn(timer / maxTimer, EasingTypes.Back, 1.70158f, maxTimer));
                }
            }
        }

        public void Close()
        {
            if (!IsOpen)
            {
                return;
            }

            animate = true;

            mode = Modes.Closing;

            timer = 0f;

            // IsOpen flips at once, before the animation ends, so an Open right after Close
            // restarts from the collapsed position.
            IsOpen = false;
        }

        public void Open()
        {
            if (IsOpen)
            {
                return;
            }

            animate = true;

            mode = Modes.Opening;

            timer = 0f;

            IsOpen = true;
        }

        private static bool IsAvailable(Buttons button)
        {
            switch (button)
            {
                case Buttons.Doctors:
                    // Needs at least two treatment or intensive care rooms; a single one is not
                    // enough.
                    return HospitalController.Instance.Active.Rooms.Count(r => r.Data.IsTreatment || r.Data.IsIntensiveCareUnit) > 1;

                case Buttons.Inventory:
                case Buttons.MedicineShop:
                    return HospitalController.Instance.Active.Rooms.Any(r => r.Data.IsPharmacy);

                case Buttons.Build:
                    return GameController.Instance.Player.Level >= 12;

                case Buttons.Career:
                case Buttons.Settings:
                    return true;

                default:
                    return false;
            }
        }

        private void OnTrainedDoctor(NonPlayerCharacter.DoctorData doctorData)
        {
            ShowHint("btn_Doctors");
        }

        private void OnBuiltRoom()
        {
            // RefreshButtons always collapses the menu, so the previous state is remembered and
            // the opening animation replayed.
            var wasOpen = this.IsOpen;
            this.RefreshButtons();

            if (wasOpen)
            {
                this.Open();
            }
        }

        /// <summary>
        /// With a name, toggles each img_Hint whose parent is that button or btn_MainMenu, so the
        /// burger badge changes along with it. With an empty name, toggles every hint under the
        /// panel. Inactive children are included so hidden hints can be shown.
        /// </summary>
        private void ShowHint(string name = "", bool active = true)
        {
            if (name != string.Empty)
            {
                var images = this.GetComponentsInChildren<Image>(true).Where(o => o.name.Equals("img_Hint"));

                foreach (var image in images)
                {
                    if (image.transform.parent.name == "btn_MainMenu" || image.transform.parent.name == name)
                    {
                        image.gameObject.SetActive(active);
                    }
                }
            }
            else
            {
                var images = this.GetComponentsInChildren<Image>(true).Where(o => o.name.Equals("img_Hint"));

                foreach (var image in images)
                {
                    image.gameObject.SetActive(active);
                }
            }
        }
    }
}
