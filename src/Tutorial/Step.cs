/*
 * Holds the serialized data of one tutorial step and its requirements, and tracks progress toward
 * finishing it. PerformAction matches an action name and trigger against each Requirement, which
 * counts up clamped to its Amount. The step then deactivates once IsFinished holds, or signals
 * Refreshed when progress changed. Tab-to-continue steps ignore requirements and only advance
 * TabIndex through their text items. CanBeFinished predicts the same outcome without changing
 * state, and the static events report every step's transitions to any listener.
 */
using System;
using System.Linq;
using UnityEngine;
using PelnoLor.Events;
using PelnoLor.UI;
using PelnoLor;

namespace Tutorial {
    [Serializable]
    public class Requirement {
        [SerializeField]
        private int name;
        [SerializeField]
        private int interaction;
        /// <summary>
        /// Cache for Interaction; not serialized, so it starts at the enum's default after loading.
        /// </summary>
        [NonSerialized]
        private Interactions foundInteraction;
        [SerializeField]
        private string trigger;
        [SerializeField]
        private int amount;
        [SerializeField]
        private bool isNecessary;

        public int Name {
            get { return name; }
        }

        public Interactions Interaction {
            get {
                // While the cached value equals None it is cast again from the serialized int on
                // each read.
                if (foundInteraction == Interactions.None) {
                    foundInteraction = (Interactions)interaction;
                }
                return foundInteraction;
            }
        }

        public string Trigger {
            get { return trigger; }
        }

        public int Amount {
            get { return amount; }
        }

        public bool IsNecessary {
            get { return isNecessary; }
        }

        public float CurrentAmount { get; private set; }

        /// <summary>
        /// A requirement with Amount 0 is ready from the start, since 0 &gt;= 0.
        /// </summary>
        public bool IsReady {
            get { return CurrentAmount >= Amount; }
        }

        public bool WaitForSomething {
            // These are the kinds that Listener buffers and replays when a step needing them
            // activates.
            get { return Interaction == Interactions.CanCollectActivity || Interaction == Interactions.CanUseMedicine; }
        }

        /// <summary>
        /// Private, so no code outside the class can create requirements with new.
        /// </summary>
        private Requirement() { }

        public void Add(float amount) {
            Set(CurrentAmount + amount);
        }

        /// <summary>
        /// Progress stays within 0..Amount: with Amount 3 and CurrentAmount 2, Add(5) gives 3 and
        /// Add(-4) gives 0.
        /// </summary>
        public void Set(float amount) {
            CurrentAmount = Mathf.Clamp(amount, 0, Amount);
        }
    }

    [Serializable]
    public class Step {
        [SerializeField]
        private string name;
        [SerializeField]
        private bool tabToContinue;
        [SerializeField]
        private bool hasGuide;
        [SerializeField]
        private string animation;
        [SerializeField]
        private int textItemCount;
        [SerializeField]
        private Requirement[] requirements;

        [SerializeField]
        private float horizontalPosition;
        [SerializeField]
        private float verticalPosition;


        /// <summary>
        /// Static, so a single subscription hears every step's refresh, enable and disable.
        /// </summary>
        internal static event TutorialStepEvent Refreshed;
        internal static event TutorialStepEvent Enabled;
        internal static event TutorialStepEvent Disabled;

        private const string tabToContinueAction = "click";

        public string Name {
            get { return name; }
        }
        public bool TabToContinue {
            get { return tabToContinue; }
        }
        public bool HasGuide {
            get { return hasGuide; }
        }
        public string Animation {
            get { return animation; }
        }
        public int TextItems {
            get { return textItemCount; }
        }
        /// <summary>
        /// Not serialized; counts taps through the text items and resets only with a new instance.
        /// </summary>
        public int TabIndex { get; private set; }

        public Requirement[] Requirements {
            get { return requirements; }
        }

        public float HorizontalPosition {
            get { return horizontalPosition; }
        }
        public float VerticalPosition {
            get { return verticalPosition; }
        }

        public bool IsFinished {
            get {
                // singlePossible holds when no requirement is necessary; then any one ready
                // requirement finishes the step, while an empty list never finishes.
                bool singlePossible = !Requirements.Select(r => !r.IsNecessary).Contains(false);
                if (singlePossible) {
                    return Requirements.Select(r => r.IsReady).Contains(true);
                } else {
                    // Otherwise every necessary requirement must be ready and optional ones are
                    // ignored: necessary-and-ready A plus optional-and-unready B finishes.
                    return !Requirements.Select(r => r.IsReady || !r.IsNecessary).Contains(false);
                }
            }
        }

        public bool IsValid {
            get {
                return true;
            }
        }
        private Step() {
            TabIndex = 0;
        }

        public void Activate() {
            if (Enabled != null) {
                Enabled.Invoke(this);
            }
        }

        public void Deactivate() {
            if (Disabled != null) {
                Disabled.Invoke(this);
            }
        }

        private void Refresh() {
            if (Refreshed != null) {
                Refreshed.Invoke(this);
            }
        }

        public bool ExpectsInteraction(Interactions interaction) {
            // && binds tighter than ||, so Click counts as expected on a tab-to-continue step even
            // without a matching requirement.
            return Requirements.Select(r => r.Interaction).Contains(interaction) || interaction == Interactions.Click && TabToContinue;
        }

        public bool HasRequirementContaining(Type type) {
            // Plain substring test of the type's short name against each trigger.
            return Requirements.Count(r => r.Trigger.Contains(type.Name)) > 0;
        }

        public void PerformAction(string action, string requirementIdentifier, int amount, bool useAdd = true) {
            action = action.Trim();

            // Tab steps advance on any action: with textItemCount 3, the first two calls refresh
            // at TabIndex 1 and 2, and the third reaches 3 and deactivates.
            if (TabToContinue) {
                TabIndex++;
                if (TabIndex >= textItemCount) {
                    Deactivate();
                } else {
                    Refresh();
                }
                return;
            }

            bool refreshNedded = false;
            // Matching is exact and case-sensitive on the Interactions name and the trigger;
            // requirements already ready are skipped.
            foreach (Requirement r in Requirements.Where(r => r.Interaction.ToString().Equals(action) && r.Trigger.Equals(requirementIdentifier) && !r.IsReady)) {
                if (useAdd) {
                    r.Add(amount);
                    refreshNedded = true;
                } else if (r.CurrentAmount != amount) {
                    r.Set(amount);
                    refreshNedded = true;
                }
            }

            // Finishing is checked even when nothing matched, and deactivation takes precedence
            // over a refresh.
            if (IsFinished) {
                Deactivate();
            } else if (refreshNedded) {
                Refresh();
            }
        }

        /// <summary>
        /// Predicts whether PerformAction with the same arguments would finish the step, without
        /// changing any state.
        /// </summary>
        public bool CanBeFinished(string action, string requirementIdentifier, int amount, bool useAdd = true) {
            if (TabToContinue) {
                // True only for the "click" action on the last text item, where TabIndex + 1 has
                // reached textItemCount.
                return action.Equals(tabToContinueAction) && !(TabIndex + 1 < textItemCount);
            }

            Requirement[] activeRequirements = Requirements.Where(r => r.Interaction.ToString().Equals(action) && r.Trigger.Equals(requirementIdentifier) && !r.IsReady).ToArray();
            if (activeRequirements.Length == 0) {
                return false;
            }

            bool result = true;
            foreach (Requirement r in activeRequirements) {
                // Each matching requirement must be optional or reach its Amount: with Amount 5,
                // CurrentAmount 3 and amount 2 in add mode, 5 >= 5 holds. Other requirements of
                // the step are not checked.
                result &= !r.IsNecessary || (useAdd ? r.CurrentAmount + amount : amount) >= r.Amount;
            }
            return result;
        }

        public void RefreshRequirements(Requirement[] requirements) {
            // Replaces the array reference; progress comes from whatever CurrentAmount the new
            // requirement objects hold.
            this.requirements = requirements;
        }

        public override string ToString() {
            // Produces e.g. "Step(Id = intro)" from the step's Name.
            return string.Format("{0}(Id = {1})", GetType().Name, Name);
        }
    }
}
