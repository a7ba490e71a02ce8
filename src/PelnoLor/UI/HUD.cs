/*
 * Drives the heads-up display as a single shared instance. On Awake it hooks handlers onto
 * tutorial, dialog, NPC assignment, build, swap and payment events, and most of them end in
 * ShowButtons, which plays Animator triggers to slide the main buttons in or out. DisableButtons
 * can lock the buttons hidden. A pending-purchase panel blocks all player input until the purchase
 * succeeds or is cancelled, and Update spins its loading image in the meantime. MainMenuButton
 * calls Expand and Shrink to open and close the main menu panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using PelnoLor.Payment;
using PelnoLor.Hospital;
using System.Collections.Generic;
using Quests;
using NonPlayerCharacter;

namespace PelnoLor.UI
{
    public class HUD : UIItem
    {
        public static HUD Instance { get; private set; }

        /// <summary>
        /// Spins the img_Loading image inside the pending-request panel, driven from Update.
        /// </summary>
        private Rotation loadingPanel;
        private MainMenuButton mainMenu;
        /// <summary>
        /// buttonsVisible records which Animator trigger was last sent, so a trigger is only sent
        /// when the state changes. buttonsAreDisabled is set only by DisableButtons and forces the
        /// buttons hidden, whatever ShowButtons is asked.
        /// </summary>
        private bool buttonsVisible = true, buttonsAreDisabled;
        /// <summary>
        /// Starts true, so the first OnEnable hides the HUD instead of running its button checks.
        /// </summary>
        private bool shallHide = true;
        private GameObject pendingRequestPanel;
        private List<GameObject> clickableButtons = new List<GameObject>();
        public PlayerInformationPanel Information { get { return GetComponentInAnchestor<PlayerInformationPanel>(); } }
        public Transform BoosterPanel { get { return GetComponentInAnchestorsByName<RectTransform>("panel_Boosters").transform; } }

        #region Functions

        protected override void Awake()
        {
            base.Awake();

            // Setup the singleton
            if (Instance == null)
                Instance = this;

            else if (Instance != this)
            {
                // Only this component is destroyed, and returning here keeps the duplicate from
                // adding a second set of event handlers.
                Destroy(this);
                return;
            }

            if (transform.root == null)
                DontDestroyOnLoad(gameObject);

            // Setup quest hinting
            GetComponentInAnchestorsByName<Button>("btn_Quests").onClick.AddListener(OnQuests);
            // The hint starts hidden, appears whenever any quest goal is completed, and is hidden
            // again when the quests button is pressed.
            SetQuestHintEnabled(false);
            QuestData.GoalCompleted += (QuestData quest, QuestGoalData goal) => SetQuestHintEnabled(true);

            mainMenu = GetComponentInAnchestor<MainMenuButton>();
            // Single clicks go to OnClick, which closes an open main menu when the pointer is not
            // over UI.
            PlayerInputEvent.Instance.AddClickListener(PlayerInputEvent.ClickType.Single, OnClick);

            // Disable main buttons if necessary
            Tutorial.Controller.Instance.Started += () => DisableButtons(true);
            Tutorial.Controller.Instance.Ended += () => DisableButtons(false);
            Dialog.Opened += (dialog) =>
            {
                ShowButtons(false);
            };

            Dialog.Closed += (dialog) =>
            {
                // While a room build is expected, closing a dialog leaves the buttons hidden for
                // the build step.
                if (HospitalRoom.Build.Expected)
                    return;

                ShowButtons(true);
            };

            NPC.AssignStart += OnNPCEvent;
            NPC.AssignEnd += OnNPCEvent;

            HospitalRoom.Build.Enabled += OnBuildModeEvent;
            HospitalRoom.Build.Disabled += OnBuildModeEvent;

            HospitalRoom.Swap.Enabled += () => ShowButtons(false);
            HospitalRoom.Swap.Disabled += () => ShowButtons(true);

            pendingRequestPanel = GetComponentInAnchestorsByName<RectTransform>("panel_PendingRequest").gameObject;
            // From a purchase request until it is cancelled or succeeds, the pending panel is
            // shown and all player input is turned off. Both outcomes undo the same two steps.
            PaymentManager.Instance.PurchaseRequested += () =>
            {
                pendingRequestPanel.SetActive(true);
                PlayerInputEvent.Instance.EnableAll(false);
            };
            PaymentManager.Instance.PurchasedCancelled += () =>
            {
                pendingRequestPanel.SetActive(false);
                PlayerInputEvent.Instance.EnableAll(true);
            };
            PaymentManager.Instance.PurchasedSuccessfully += () =>
            {
                pendingRequestPanel.SetActive(false);
                PlayerInputEvent.Instance.EnableAll(true);
            };
            loadingPanel = new Rotation(pendingRequestPanel.GetComponentInAnchestorsByName<Transform>("img_Loading"));

            // Refresh booster UI
            Boosters.BoosterController.Instance.RefreshUI();
        }
        void OnEnable()
        {
            // Awake has already run when the first OnEnable fires, so the singleton and event
            // handlers are in place before the HUD is switched off here.
            if (shallHide)
            {
                gameObject.SetActive(false);
                shallHide = false;
            }
            else
            {
                GetComponentInChildren<FirstGoButton>(true).Check();
                GetComponentInChildren<FirstPaymentButton>(true).Check();
            }
        }
        void OnQuests()
        {
            SetQuestHintEnabled(false);
            DialogContainer.Instance.Get<QuestsDialog>().Open();
        }
        void OnClick(Vector3 pos)
        {
            if (mainMenu.IsOpen)
                if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverAnUserInterfaceInstance())
                mainMenu.Close();
        }

        void OnNPCEvent(NonPlayerCharacter.NPC npc)
        {
            // Both assign start and assign end land here, and the buttons stay hidden as long as
            // HospitalRoom.Assign.Expected is true.
            ShowButtons(!HospitalRoom.Assign.Expected);
        }
        void OnBuildModeEvent()
        {
            ShowButtons(!HospitalRoom.Build.Expected);
        }

        /// <summary>
        /// Example: DisableButtons(true) while the buttons are shown sends Disable once. Until
        /// DisableButtons(false) is called, every ShowButtons(true) from dialogs or modes takes the
        /// early-return branch and keeps them hidden.
        /// </summary>
        public void DisableButtons(bool disabled)
        {
            buttonsAreDisabled = disabled;
            ShowButtons(!disabled);
        }
        /// <summary>
        /// Showing also requires that no NPC assignment is expected and no dialog is open. A
        /// request that matches the current state sends no trigger, but the in or out sound for the
        /// resulting state plays on every call.
        /// </summary>
        public void ShowButtons(bool visible)
        {
            Animator animator = GetComponent<Animator>();
            if(buttonsAreDisabled)
            {
                if (buttonsVisible)
                {
                    animator.SetTrigger("Disable");
                    buttonsVisible = false;
                }

                SoundManager.Instance.InvokeSound(SoundManager.Sounds.MenuButtonsOut);
                return;
            }

            if (visible && !buttonsVisible && !HospitalRoom.Assign.Expected && !DialogContainer.Instance.IsDialogOpen)
            {
                animator.SetTrigger("Enable");
                buttonsVisible = true;
            }
            else if (!visible && buttonsVisible)
            {
                animator.SetTrigger("Disable");
                buttonsVisible = false;
            }

            SoundManager.Instance.InvokeSound(buttonsVisible ? SoundManager.Sounds.MenuButtonsIn : SoundManager.Sounds.MenuButtonsOut);
        }
        /// <summary>
        /// Expand and Shrink are called by MainMenuButton. All three look up the MainMenuPanel on
        /// each call instead of caching it.
        /// </summary>
        public void RefreshMainButtons()
        {
            MainMenuPanel mainMenu = GetComponentInAnchestor<MainMenuPanel>();
            mainMenu.RefreshButtons();
        }
        public void Expand()
        {
            MainMenuPanel mainMenu = GetComponentInAnchestor<MainMenuPanel>();
            mainMenu.Open();
        }
        public void Shrink()
        {
            MainMenuPanel mainMenu = GetComponentInAnchestor<MainMenuPanel>();
            mainMenu.Close();
        }

        void SetQuestHintEnabled(bool enabled)
        {
            GetComponentInAnchestorsByName<Image>("img_QuestHint").gameObject.SetActive(enabled);
        }

        /// <summary>
        /// The spinner turns only while the purchase panel is active.
        /// </summary>
        void Update()
        {
            if(pendingRequestPanel.gameObject.activeSelf)
                loadingPanel.Rotate();
        }

        #endregion
        private class Rotation
        {
            private Transform toRotate;
            /// <summary>
            /// Degrees about the z axis per call. Rotate is called once per frame, so the spin
            /// speed follows the frame rate.
            /// </summary>
            const float speed = -1f;
            public Rotation(Transform toRotate)
            {
                this.toRotate = toRotate;
            }
            public void Rotate()
            {
                toRotate.Rotate(0f, 0f, speed);
            }
        }
    }
}
