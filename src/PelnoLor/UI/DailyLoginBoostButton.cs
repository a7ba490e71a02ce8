/*
 * Shows a once-per-day boost button and tracks its state in saved timestamp strings; a day counts
 * as collected or created when the stored date equals today's local date. Awake decides once per
 * session whether the feature is unlocked, wires the click and the UI parts, and then runs Check
 * now and after every dialog closes. Check picks a random boost type the first time an uncollected
 * day is seen.
 */
using PelnoLor.Core;
using Quests;
using System;
using System.Collections.Generic;
using Tutorial;
using Alvario.Modules.SaveLoad;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class DailyLoginBoostButton : UIItem
    {
        private bool isActive;

        private bool isAvailable;

        private List<Image> images = new List<Image>();

        private Text text;

        private static bool isInitialized;

        public DailyLoginBoostButton()
        {
        }

        /// <summary>
        /// Recomputes availability from the saved dates. A missing key falls back to the default
        /// DateTime, whose date never equals today, so a fresh save shows the boost as available.
        /// </summary>
        private void Check()
        {
            this.isAvailable = false;
            DateTime lastCollected = DateTime.Parse(SaveHandler.Module.Get<string>("LastDailyLoginBoostCollected", new DateTime().ToString()));
            if (DateTime.Today.CompareTo(lastCollected.Date) != 0)
            {
                this.isAvailable = true;
            }
            DateTime lastCreated = DateTime.Parse(SaveHandler.Module.Get<string>("LastDailyLoginBoostCreated", new DateTime().ToString()));
            // A new type is rolled only when none was created today, so closing dialogs during one
            // day keeps the same boost; e.g. created yesterday and not collected today gives a
            // fresh random pick.
            if (this.isAvailable && DateTime.Today.CompareTo(lastCreated.Date) != 0)
            {
                Array values = Enum.GetValues(typeof(Boosts));
                System.Random random = new System.Random();
                Boosts boost = (Boosts)values.GetValue(random.Next(values.Length));
                SaveHandler.Module.Set<string>("DailyLoginBoostType", boost.ToString());
                SaveHandler.Module.Set<string>("LastDailyLoginBoostCreated", DateTime.UtcNow.ToLocalTime().ToString());
            }
            this.GetComponentInAnchestorsByName<Animator>("img_BoostInactive").enabled = this.isAvailable;
            this.text.enabled = !this.isAvailable;
            this.images.ForEach((Image i) => i.fillAmount = (this.isAvailable ? 1f : 0f));
            base.gameObject.SetActive(this.isAvailable);
        }

        private void OnClick()
        {
            if (!this.isAvailable)
            {
                return;
            }
            if (DialogContainer.Instance.GetOpenedDialog())
            {
                return;
            }
            DialogContainer.Instance.Get<DailyLoginBoostDialog>().Open();
        }

        protected override void Awake()
        {
            base.Awake();
            // The flag is static, so the unlock check runs once per session; when it is already
            // set, isActive keeps its false default and this instance hides.
            if (!DailyLoginBoostButton.isInitialized)
            {
                if (Controller.Instance.HasPlayed(Tutorials.Booster))
                {
                    DateTime today = DateTime.Today;
                    DateTime unlockTime = DateTime.Parse(SaveHandler.Module.Get<string>("DailyBoostUnlockTime", new DateTime().ToString()));
                    // Unlocked once today is on or after the saved unlock time; with no saved
                    // value the default date lies before any today.
                    if (today.CompareTo(unlockTime) >= 0)
                    {
                        this.isActive = true;
                    }
                }
                DailyLoginBoostButton.isInitialized = true;
            }
            base.gameObject.SetActive(this.isActive);
            if (!this.isActive)
            {
                return;
            }
            base.GetComponent<Button>().onClick.AddListener(this.OnClick);
            this.images.Add(this.GetComponentInAnchestorsByName<Image>("img_BoostActive"));
            this.images.Add(this.GetComponentInAnchestorsByName<Image>("img_BoostIcon"));
            this.text = this.GetComponentInAnchestorsByName<Text>("panel_Timer");
            Dialog.DialogEvent onClosed = null;
            onClosed = (Dialog trigger) =>
            {
                if (this == null)
                {
                    Dialog.Closed -= onClosed;
                    return;
                }
                this.Check();
            };
            Dialog.Closed += onClosed;
            this.Check();
        }

        private void Update()
        {
            if (this.isAvailable)
            {
                return;
            }
            // Seconds left until the next quest reset, rounded; 90.4 s left gives 90 before
            // formatting.
            int secondsLeft = (int)Math.Round((QuestController.Instance.NextReset - DateTime.UtcNow.ToLocalTime()).TotalSeconds);
            this.text.text = secondsLeft.ToGameTimeShortened();
        }
    }
}
