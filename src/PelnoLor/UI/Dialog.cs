/*
 * Base class for popup dialogs. The sealed Awake registers the dialog with DialogContainer, runs
 * the subclass's InitializeCustom, wires a child btn_Close to Close, leaves the dialog inactive
 * and raises Created. Open and Close play the Animator states of the same name, set IsOpen and
 * raise the static Opened and Closed events. The Animator's transition events come back through
 * OnTransitionEvent, and OutEnd deactivates the GameObject.
 */
using System;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PelnoLor.UI
{
    public abstract class Dialog : UIItem, IOpenClose, IPointerClickHandler
    {
        private bool IsInitialized;
        private DialogEvent openedHandler;
        private DialogEvent closedHandler;

        public static event UIEventHandler Created;
        public static event DialogEvent Opened;
        public static event DialogEvent Closed;

        public bool IsOpen { get; private set; }
        public bool ClickIsEnabled { get; set; }

        public delegate void DialogEvent(Dialog d);

        protected abstract void InitializeCustom();

        protected sealed override void Awake()
        {
            base.Awake();
            
            DialogContainer.Instance.Add(this);

            Initialize();

            ClickIsEnabled = true;

            if (!(this is InformationDialog) && !(this is XpInfoDialog) && !(this is LevelUpDialog))
            {
                // Opened and Closed are static, so every dialog's handler sees every dialog and
                // ignores other instances. Information, XP-info and level-up dialogs get no
                // handlers, so they play no popup sounds or menu music.
                Opened += openedHandler = (trigger) =>
                {
                    if (trigger == null)
                        return;

                    if (this != trigger)
                        return;

                    SoundManager.Instance.InvokeSound(SoundManager.Sounds.PopupIn);

                    SoundManager.Instance.SetBackgroundVolume(.8f);

                    SoundManager.Instance.InvokeSound(SoundManager.Sounds.BGM_Menu, looped:true);
                };

                Closed += closedHandler = (trigger) =>
                {
                    if (this != trigger)
                        return;

                    SoundManager.Instance.InvokeSound(SoundManager.Sounds.PopupOut);

                    SoundManager.Instance.StopSound(SoundManager.Sounds.BGM_Menu);

                    SoundManager.Instance.SetBackgroundVolume(1f);
                };
            }

            if (Created != null)
                Created(this);
        }

        /// <summary>
        /// Close leaves the GameObject active so the Close animation can play;
        /// OnFinishedCloseAnimation deactivates it when the OutEnd transition event arrives.
        /// </summary>
        public virtual void Close()
        {
            if (!IsOpen)
                return;

            if (GetComponent<Animator>() != null)
            {
                GetComponent<Animator>().Play("Close");
            }

            IsOpen = false;

            if (Closed != null)
                Closed(this);
        }

        public void Open()
        {
            if (!IsInitialized)
                return;

            if (IsOpen)
                return;

            gameObject.SetActive(true);

            if (this.GetComponent<Animator>() != null)
            {
                this.GetComponent<Animator>().Play("Open");
            }

            // Opening a dialog turns all player input off.
            PlayerInputEvent.Instance.EnableAll(false);

            IsOpen = true;

            if (Opened != null)
                Opened(this);
        }

        public void OnTransitionEvent(string transitionType = null)
        {
            if (transitionType == null || transitionType.Equals(string.Empty))
            {
                return;
            }

            switch (TransitionEvents.getEnumValue(transitionType))
            {
                case TransitionEvents.Events.InStart:
                    break;
                case TransitionEvents.Events.InEnd:
                    this.OnFinishedOpenAnimation();
                    break;
                case TransitionEvents.Events.OutStart:
                    break;
                case TransitionEvents.Events.OutEnd:
                    this.OnFinishedCloseAnimation();
                    break;
                default:
                    break;
            }
        }

        private void InitializeCloseButton()
        {
            var closeButton = this.GetComponentInAnchestorsByName<UnityEngine.UI.Button>("btn_Close");

            if (closeButton != null)
            {
                closeButton.onClick.AddListener(Close);
            }
        }
        /// <summary>
        /// IsInitialized is still false here, so Open returns at once: IsOpen stays false, Close is
        /// skipped and the dialog simply ends up inactive. Setting IsInitialized last lets later
        /// Open calls go through.
        /// </summary>
        private void Initialize()
        {
            this.InitializeCustom();
            this.InitializeCloseButton();

            Open();
            gameObject.SetActive(false);

            if (IsOpen)
            {
                Close();
            }

            IsInitialized = true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!this.ClickIsEnabled)
                return;

            if (Tutorial.Controller.Instance.IsActive)
                return;

            // A click whose hit object is not a direct child of an object carrying the dialog's
            // name closes the dialog, except for the four dialog types listed, which stay open.
            if (!eventData.pointerCurrentRaycast.gameObject.transform.parent.name.Equals(this.name)
                && !(this is RecievedItemsDialog)
                && !(this is LevelUpDialog)
                && !(this is CompensationGiftDialog)
                && !(this is DailyLoginDialog))
            {
                Close();
            }
        }

        protected virtual void OnFinishedOpenAnimation()
        {
        }

        protected virtual void OnFinishedCloseAnimation()
        {
            gameObject.SetActive(false);
        }

        protected virtual void OnDestroy()
        {
            // Removing the stored handlers keeps the static events from calling into a destroyed
            // dialog.
            Opened -= openedHandler;
            Closed -= closedHandler;
        }
    }
}
