/*
 * Turns game input and process notifications into uniform tutorial interactions, and controls
 * which UI elements the player may use during a step. Process events, room and pin clicks, left
 * clicks and button presses all pass through FireInteraction. It raises Interaction with an
 * Interactions value and a path string, and buffers activity, medicine and process kinds in
 * entries. On step activation the scene is rescanned into interactable, everything is locked, and
 * buffered activity and medicine events that the step asks for are replayed after a short delay.
 * EnableRequiredTriggers unlocks only elements whose path is a prefix of a requirement trigger.
 * InitializeEventListening(true) must run before any of this can happen.
 */
using PelnoLor;
using PelnoLor.Events;
using PelnoLor.Hospital;
using PelnoLor.Hospital.UI;
using PelnoLor.Processes;
using PelnoLor.UI;
using NonPlayerCharacter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Alvario.Extensions;
using Alvario.Modules.Processes;

namespace Tutorial {
    public class Listener {
        internal delegate void TutorialListenerEvent(object sender, ListenerEventArgs args);
        /// <summary>
        /// Raised for every interaction, live or replayed; subscribers compare args.Interaction and
        /// args.Path against step requirements.
        /// </summary>
        internal event TutorialListenerEvent Interaction;

        private static bool log = false;

        /// <summary>
        /// Created lazily on first access to Instance; the private constructor leaves Instance as
        /// the only way to obtain one.
        /// </summary>
        private static Listener unique = null;
        public static Listener Instance {
            get {
                if (unique == null) {
                    unique = new Listener();
                }
                return unique;
            }
        }

        #region StructData
        /// <summary>
        /// Snapshot of a fired interaction kept for later replay; being a struct, List.Contains and
        /// Remove compare it by its Sender and Args references.
        /// </summary>
        private struct InteractionEntry {
            public object Sender { get; private set; }
            public ListenerEventArgs Args { get; private set; }

            public InteractionEntry(object sender, ListenerEventArgs args) {
                Sender = sender;
                Args = args;
            }
        }
        #endregion

        internal class ListenerEventArgs : EventArgs {
            public Interactions Interaction { get; private set; }
            public string Path { get; private set; }

            public ListenerEventArgs(Interactions interaction, string path) {
                Interaction = interaction;
                Path = path;
            }

            /// <summary>
            /// Formats as "(RoomClick, somePath)", used by the debug log in OnInteraction.
            /// </summary>
            public override string ToString() {
                return "(" + Interaction + ", " + Path + ")";
            }
        }

        /// <summary>
        /// Accumulates across scans: FindAllInteractable starts from the current list, so entries
        /// only leave it when their objects are destroyed.
        /// </summary>
        private List<Behaviour> interactable = new List<Behaviour>();

        /// <summary>
        /// Buffered activity, medicine and process interactions, kept so a step activated later can
        /// still see events that fired before it.
        /// </summary>
        private List<InteractionEntry> entries = new List<InteractionEntry>();

        /// <summary>
        /// Maps each hooked Button to the exact UnityAction added to it, because RemoveListener
        /// needs that same delegate instance; it also guards against hooking a button twice.
        /// </summary>
        private readonly Dictionary<Component, object> actions = new Dictionary<Component, object>();

        private Listener() { }

        /// <summary>
        /// Builds a source path from the sender and forwards the command as an interaction; senders
        /// that are neither Process nor HospitalRoom get an empty path.
        /// </summary>
        private void OnProcessEvent(object sender, string command) {
            if (log) {
                Debug.Log("Listener.OnProcessEvent(" + sender.ToString() + " +, " + command + ")");
            }

            try {
                string startOfSource = string.Empty;
                if (sender is Process) {
                    Process process = sender as Process;
                    // A process is attributed to the first NPC whose processor holds it; with no
                    // owner the event is dropped and nothing fires.
                    NPC npc = NPCController.Instance.All
                        .Where(n => n.Data.Processor.Contains(process))
                        .FirstOrDefault();
                    if (npc == null) {
                        return;
                    }
                    // For an NPC named Doc01 running a CheckupProcess the path becomes
                    // "Doc01.CheckupProcess".
                    startOfSource = npc.name + "." + sender.GetType().Name;
                } else if (sender is HospitalRoom) {
                    HospitalRoom room = sender as HospitalRoom;
                    startOfSource = room.name + ".Building";
                }

                FireInteraction(sender, new ListenerEventArgs(command.ToEnum<Interactions>(false), startOfSource));
            } catch (Exception e) {
                // Null references are swallowed silently while other exceptions are logged; in
                // both cases no interaction is fired.
                if (!(e is NullReferenceException)) {
                    Debug.LogException(e);
                }
            }
        }

        private void OnRoomClicked(HospitalRoom room) {
            FireInteraction(room, new ListenerEventArgs(Interactions.RoomClick, room.transform.Create()));
        }

        private void OnPinClicked(object sender, PinEventArgs args) {
            FireInteraction(sender, new ListenerEventArgs(Interactions.PinClick, args.Pin.transform.Create()));
        }

        private void OnClick(Vector3 pos) {
            if (log) {
                Debug.Log("CLICKED " + pos);
            }
            FireInteraction(this, new ListenerEventArgs(Interactions.Click, string.Empty));
        }

        /// <summary>
        /// Undoes the tutorial's locking: every surviving interactable is re-enabled, input
        /// elements become interactable, the three raycasters are turned back on and button hooks
        /// are removed.
        /// </summary>
        private void OnTutorialEnded() {

            foreach (var item in interactable) {
                // Unity's null check also skips components whose objects have been destroyed since
                // the scan.
                if (item != null) {
                    item.enabled = true;
                }
            }

            interactable.OfType<IInputEvent>().ToList().ForEach(i => { i.Interactable = true; });

            GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(true);
            GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(true);
            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(true);

            StopListeningToButtons();
        }

        /// <summary>
        /// Order matters: the scan must run before SetAllLocked so newly appeared elements are
        /// locked too.
        /// </summary>
        private void OnTutorialStepActivated(Step step) {
            FindAllInteractables();

            SetAllLocked(true);

            // Listener is not a MonoBehaviour, so the replay coroutine is hosted on
            // GameController.
            GameController.Instance.StartCoroutine(InvokeCalls(step));
        }

        private Behaviour skipButton {
            get {
                return actions.Keys.OfType<Behaviour>()
                   .Where(b => b.name.Equals("btn_Skip") && b.transform.parent.parent.name.Equals("dialog_TimeSkip"))
                   .FirstOrDefault();
            }
        }

        /// <summary>
        /// Replays buffered CanCollectActivity and CanUseMedicine entries, but only for kinds the
        /// step has a requirement for; replayed entries are then dropped from the buffer.
        /// </summary>
        private IEnumerator InvokeCalls(Step step) {
            // The short wait lets the step finish activating before replayed events reach
            // subscribers.
            yield return new WaitForSeconds(0.01f);

            Interactions[] toCheck = new Interactions[] {
                Interactions.CanCollectActivity,
                Interactions.CanUseMedicine
            };

            // Removals are collected and applied after the loops, because removing from entries
            // while it is being enumerated would throw.
            List<InteractionEntry> toRemove = new List<InteractionEntry>();

            foreach (var interaction in toCheck) {
                Requirement r = step.Requirements.Where(a => a.Interaction == interaction).FirstOrDefault();
                if (r == null) {
                    continue;
                }

                foreach (InteractionEntry entry in entries.Where(e => e.Args.Interaction == interaction)) {
                    if (!toRemove.Contains(entry)) {
                        toRemove.Add(entry);
                    }
                    if (Interaction != null) {
                        // Replays call the event directly rather than FireInteraction, so they are
                        // not buffered again.
                        Interaction.Invoke(entry.Sender, entry.Args);
                    }
                }
            }

            toRemove.ForEach(e => entries.Remove(e));
        }

        /// <summary>
        /// true hooks every input source and false unhooks them and the buttons; calling with true
        /// twice in a row subscribes each handler twice, so every interaction would fire twice.
        /// </summary>
        public void InitializeEventListening(bool enable) {
            if (enable) {
                Controller.Instance.StepActivated += OnTutorialStepActivated;
                Controller.Instance.Ended += OnTutorialEnded;
                ProcessMediator.RegisterdEvent += OnProcessEvent;
                PlayerInputEvent.Instance.AddClickListener(PointerEventData.InputButton.Left, OnClick);
                PinHandler.Clicked += OnPinClicked;
                HospitalRoom.Clicked += OnRoomClicked;

                if (log) {
                    // The logging handler is attached only while the static log flag is true.
                    Interaction += OnInteraction;
                }
            } else {
                Controller.Instance.StepActivated -= OnTutorialStepActivated;
                Controller.Instance.Ended -= OnTutorialEnded;
                ProcessMediator.RegisterdEvent -= OnProcessEvent;
                PlayerInputEvent.Instance.RemoveClickListener(PointerEventData.InputButton.Left, OnClick);
                PinHandler.Clicked -= OnPinClicked;
                HospitalRoom.Clicked -= OnRoomClicked;
                StopListeningToButtons();

                if (log) {
                    Interaction -= OnInteraction;
                }
            }
        }

        private void FindAllInteractables() {
            foreach (var rootObject in SceneManager.GetActiveScene().GetRootGameObjects()) {
                RefreshListening(rootObject);
            }
        }

        private void RefreshListening(GameObject g) {
            FindAllInteractable(g);
            ListenToButtons();
        }

        /// <summary>
        /// Merges the interactive UI components found from g into interactable: standard UI
        /// controls, dialogs other than TransferPatientsDialog, and any Behaviour implementing
        /// IInputEvent.
        /// </summary>
        public void FindAllInteractable(GameObject g) {
            Behaviour[] result = g.transform.GetComponentsInAnchestors<Behaviour>();

            List<Behaviour> found = new List<Behaviour>(interactable);
            found.AddRange(result.OfType<EventTrigger>().ToArray());
            found.AddRange(result.OfType<Button>().ToArray());
            found.AddRange(result.OfType<Dropdown>().ToArray());
            found.AddRange(result.OfType<InputField>().ToArray());
            found.AddRange(result.OfType<Toggle>().ToArray());
            found.AddRange(result.OfType<Scrollbar>().ToArray());
            found.AddRange(result.OfType<ScrollbarFade>().ToArray());
            found.AddRange(result.OfType<Slider>().ToArray());
            found.AddRange(result.OfType<Dialog>().Where(d => !(d is TransferPatientsDialog)).ToArray());
            found.AddRange(result.Where(b => b is IInputEvent));

            // Distinct removes components found by earlier scans; OfType drops plain null
            // references.
            interactable = found.Distinct()
                .OfType<Behaviour>()
                .ToList();
            // Destroyed Unity objects are not real null references, so they survive OfType;
            // Unity's overloaded == removes them here.
            interactable.RemoveAll(i => i == null);
        }

        private T[] FindAll<T>(GameObject g) where T : Component {
            return g.transform.GetComponentsInAnchestors<T>()
                .Where(o => !actions.ContainsKey(o))
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Unlocks only the elements a step's requirements point at; steps that advance by tapping
        /// keep everything as SetAllLocked left it.
        /// </summary>
        public void EnableRequiredTriggers(Step step) {
            if (step == null) {
                return;
            }

            if (step.TabToContinue) {
                return;
            }

            FindAllInteractables();
            interactable.RemoveAll(i => i == null);

            // Button and PinClick requirements may target any interactable, so every scanned
            // element is tested.
            if (step.ExpectsInteraction(Interactions.Button) || step.ExpectsInteraction(Interactions.PinClick)) {
                foreach (var b in interactable) {
                    Interactions[] enable = new Interactions[] {
                        Interactions.Button,
                        Interactions.PinClick
                    };

                    string path = b.transform.Create();
                    foreach (Requirement r in step.Requirements.Where(r => enable.Contains(r.Interaction))) {
                        // |= only ever switches elements on, never off. A prefix match also
                        // unlocks ancestors of the target: with path "A.B" and trigger "A.B.C",
                        // the element at "A.B" is enabled; the Equals check is already covered by
                        // StartsWith.
                        b.enabled |= r.Trigger.StartsWith(path);
                        b.enabled |= r.Trigger.Equals(path);
                    }
                }
            }

            if (step.ExpectsInteraction(Interactions.RoomClick) || step.ExpectsInteraction(Interactions.PinClick)) {
                // Room and pin clicks arrive through IInputEvent elements, which carry their own
                // Interactable flag.
                foreach (var b in interactable.Where(i => i is IInputEvent)) {
                    string path = b.transform.Create();

                    foreach (Requirement r in step.Requirements.Where(r => r.Interaction == Interactions.RoomClick || r.Interaction == Interactions.PinClick)) {
                        b.enabled |= r.Trigger.StartsWith(path);
                        b.enabled |= r.Trigger.Equals(path);
                    }
                    IInputEvent input = b as IInputEvent;
                    // Keeps the input flag in step with the enabled state just computed, so a
                    // locked element stays non-interactive.
                    input.Interactable = b.enabled;
                }
            }
        }

        /// <summary>
        /// Sets both the Behaviour's enabled flag and, for IInputEvent elements, their Interactable
        /// flag; true locks everything and false unlocks everything.
        /// </summary>
        public void SetAllLocked(bool locked) {
            interactable.ForEach(b => b.enabled = !locked);
            interactable.OfType<IInputEvent>().ToList().ForEach(i => { i.Interactable = !locked; });
        }

        /// <summary>
        /// Hooks each scanned Button once; the guard on actions keeps rescans from adding a second
        /// listener.
        /// </summary>
        private void ListenToButtons() {
            foreach (Button button in interactable.Where(i => i is Button && !actions.ContainsKey(i))) {
                Behaviour b = button;
                // The closure captures the button so PressButton reports which one was clicked.
                UnityEngine.Events.UnityAction onClick = () => PressButton(b);
                actions.Add(b, onClick);
                button.onClick.AddListener(onClick);
            }
        }

        private void StopListeningToButtons() {
            foreach (var pair in actions) {
                Button button = pair.Key as Button;
                // Buttons destroyed since hooking fail Unity's null check and are skipped.
                if (button != null) {
                    button.onClick.RemoveListener((UnityAction)pair.Value);
                }
            }
            // Clearing lets the next scan hook buttons afresh.
            actions.Clear();
        }

        private void PressButton(Behaviour b) {
            FireInteraction(b, new Listener.ListenerEventArgs(Interactions.Button, b.transform.Create()));
        }

        /// <summary>
        /// Central path for every live interaction: CanUseMedicine, CanCollectActivity,
        /// StartProcess and EndProcess are buffered for later replay before subscribers are
        /// notified.
        /// </summary>
        private void FireInteraction(object sender, ListenerEventArgs args) {
            if (args.Interaction == Interactions.CanUseMedicine || args.Interaction == Interactions.CanCollectActivity
                    || args.Interaction == Interactions.StartProcess || args.Interaction == Interactions.EndProcess) {
                entries.Add(new InteractionEntry(sender, args));
            }
            
            if (Interaction != null) {
                Interaction.Invoke(sender, args);
            }
        }

        /// <summary>
        /// Detaches itself on its first call, so it runs at most once per subscription.
        /// </summary>
        private void OnAfterTick(float deltaTime) {
            GameController.TutorialAfterTick -= OnAfterTick;
        }

        /// <summary>
        /// Debug handler that logs each interaction; it is attached only while log is true.
        /// </summary>
        private void OnInteraction(object sender, ListenerEventArgs args) {
            if (log) {
                Debug.Log("sender = " + sender + ", args = " + args);
            }
        }
    }
}
