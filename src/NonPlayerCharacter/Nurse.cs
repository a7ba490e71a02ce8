/*
 * Moves a nurse between a room's centre point and its bed or investigation points, relative to a
 * parent transform, and plays walk, idle and, only in the observation room, a treatment animation
 * at each bed. The nurse gets a random skin in Setup; after that, each GameController.AfterTick
 * advances the Movement, moves the transform and sets its facing. Transition templates live in one
 * static table shared by all nurses, and each Movement copies them, because a Transition holds its
 * own timer, direction and Ended subscribers.
 */
using System;
using System.Collections.Generic;
using PelnoLor;
using Spine;
using Spine.Unity;
using UnityEngine;
using Animation = Spine.Animation;

namespace NonPlayerCharacter
{
    public class Nurse: MonoBehaviour
    {
        private Movement movement;
        private Transform semanticalParent;
        private SkeletonAnimation spine;
        private bool treatmentEnabled;

        /// <summary>
        /// The AfterTick subscription starts here, but Tick needs movement and semanticalParent, so
        /// Setup must be called before the first tick.
        /// </summary>
        private void Awake()
        {
            GameController.AfterTick += Tick;
            spine = this.GetComponentInAnchestor<SkeletonAnimation>();
        }

        private void OnDestroy()
        {
            // Removes the handler so the static event no longer points at this destroyed
            // component.
            GameController.AfterTick -= Tick;
        }

        public void Setup(Transform semanticalParent, string room)
        {
            // Throws ArgumentException for any room other than "investigation" or "observation".
            movement = new Movement(room);
            movement.Idle += OnIdle;
            movement.Walk += OnWalk;
            this.semanticalParent = semanticalParent;
            transform.position = this.semanticalParent.position + movement.CurrentPosition;

            // UnityEngine.Random.Range with int bounds excludes the upper bound, so the skin
            // suffix is 1 to 6.
            spine.Skeleton.SetSkin("FemaleNurse_" + UnityEngine.Random.Range(1, 7));

            // Only observation nurses subscribe to TreatmentStart, so investigation nurses just
            // walk and idle.
            treatmentEnabled = room == "observation";

            if (!treatmentEnabled)
            {
                return;
            }
            movement.TreatmentStart += OnTreatmentStart;
        }

        /// <summary>
        /// The offset is refreshed after Movement.Tick so position and animation state match in
        /// each tick.
        /// </summary>
        private void Tick(float deltaTime)
        {
            movement.Tick(deltaTime);

            var previousX = transform.position.x;
            transform.position = semanticalParent.position + movement.CurrentPosition;
            // Facing is left alone while x stays the same; FlipX is true while x is increasing,
            // for example from ObservationCenter (x 0) toward ObservationBed1 (x 3.98).
            if (previousX != transform.position.x)
            {
                spine.Skeleton.FlipX = previousX < transform.position.x;
            }
        }

        private void OnWalk()
        {
            spine.AnimationState.SetAnimation(0, "walk", true);
        }

        /// <summary>
        /// The Idle raised at the start of the pause after each bed comes right after the treatment
        /// animation has started; this check leaves that animation running.
        /// </summary>
        private void OnIdle()
        {
            if (spine.AnimationName == "treatment")
            {
                return;
            }
            spine.AnimationState.SetAnimation(0, "idle", true);
        }

        private void OnTreatmentStart()
        {
            if (!treatmentEnabled)
            {
                return;
            }
            // Not looped, so Spine raises Complete at its end.
            spine.AnimationState.SetAnimation(0, "treatment", false);
            spine.AnimationState.Complete += OnTreatmentEnd;
        }

        private void OnTreatmentEnd(TrackEntry trackEntry)
        {
            // Unsubscribing before going idle keeps later completions of other animations from
            // calling this again.
            spine.AnimationState.Complete -= OnTreatmentEnd;
            OnIdle();
        }

        private class Movement
        {
            public Movement(string room)
            {
                Transition[] shared;
                // The static array is only read here and copied below; only the copies are
                // started, ticked and subscribed to.
                if (!allTransiitons.TryGetValue(room, out shared))
                {
                    throw new ArgumentException("Unable to find transitions for " + room, "room");
                }
                // Each copy is a new Transition with the same start, end and duration, in its
                // finished state with Interpolated at start.
                transitions = Array.ConvertAll(shared, t => new Transition(t));

                // Starts forward right away, but the 2 s initial wait in Tick holds the nurse at
                // the centre first.
                current = transitions.Random();
                current.Ended += OnEnded;
                current.Start(false);
            }

            public event MovementCallback Walk;
            public event MovementCallback Idle;
            public event MovementCallback TreatmentStart;
            
            private bool isWaiting => waitingTimer > 0;
            /// <summary>
            /// This flag and triggeredIdle hold Walk and Idle to one call per walk or wait phase;
            /// OnEnded clears them.
            /// </summary>
            private bool triggeredWalk;
            private bool triggeredIdle;
            private Transition[] transitions;
            private Transition current;
            private float waitingTimer = 2.0f;
            public Vector3 CurrentPosition => current.Interpolated;

            public void Tick(float time)
            {
                if (isWaiting)
                {
                    if (!triggeredIdle && Idle != null)
                    {
                        triggeredIdle = true;
                        Idle.Invoke();
                    }
                    // A negative remainder is not carried into the next phase.
                    waitingTimer -= time;
                    return;
                }

                if (!triggeredWalk && Walk != null)
                {
                    triggeredWalk = true;
                    Walk.Invoke();
                }
                current.Tick(time);
            }

            /// <summary>
            /// Runs inside Transition.Tick after that transition has marked itself ended, so the
            /// Start call below is not ignored.
            /// </summary>
            private void OnEnded(bool reversed)
            {
                // Pause 1.5 s at a bed or investigation point, 0.75 s back at the centre.
                waitingTimer = reversed ? 0.75f : 1.5f;
                if (reversed)
                {
                    current.Ended -= OnEnded;
                    // May choose the transition that just ended; moving the subscription keeps one
                    // handler on whichever is current.
                    current = transitions.Random();
                    current.Ended += OnEnded;
                }
                else if (TreatmentStart != null)
                {
                    TreatmentStart.Invoke();
                }
                // Outward legs are followed by the same leg reversed; return legs by the new leg
                // run forward.
                current.Start(!reversed);
                triggeredIdle = false;
                triggeredWalk = false;
            }

            /// <summary>
            /// Shared templates keyed by room; each array's first point is the room's centre, with
            /// durations in seconds.
            /// </summary>
            private static readonly Dictionary<string, Transition[]> allTransiitons = new Dictionary<string, Transition[]>
            {
                {
                    "investigation", new [] {
                        new Transition(Points.InvestigationCenter, Points.Investigation1, 0.9f),
                        new Transition(Points.InvestigationCenter, Points.Investigation2, 0.75f),
                        new Transition(Points.InvestigationCenter, Points.Investigation3, 1.5f)
                    }
                },
                {
                    "observation", new [] {
                        new Transition(Points.ObservationCenter, Points.ObservationBed1, 1.5f),
                        new Transition(Points.ObservationCenter, Points.ObservationBed2, 1.0f),
                        new Transition(Points.ObservationCenter, Points.ObservationBed3, 1.5f),
                    }
                }
            };
            
            public delegate void MovementCallback();

            private class Transition
            {
                public delegate void TransitionCallback(bool wasReversed);
                public event TransitionCallback Ended;

                private bool ended = false;
                private bool reversed = false;
                private float timer = 0.0f;
                private float duration;
                private Vector3 start { get; set; }
                private Vector3 end { get; set; }
                public Vector3 Interpolated { get; private set; }

                public Transition(Vector3 start, Vector3 end, float duration)
                {
                    timer = 0.0f;
                    this.start = start;
                    this.end = end;
                    this.duration = duration;
                    this.Interpolated = start;
                    ended = true;
                }

                /// <summary>
                /// Copies only the geometry and duration; timer, direction and Ended subscribers
                /// start fresh.
                /// </summary>
                public Transition(Transition other) : this(other.start, other.end, other.duration)
                {
                }

                /// <summary>
                /// Calls made while a leg is still running are ignored, so a leg cannot be
                /// restarted halfway.
                /// </summary>
                public void Start(bool reversed)
                {
                    if (!ended)
                    {
                        return;
                    }
                    timer = 0.0f;
                    this.reversed = reversed;
                    ended = false;
                }

                /// <summary>
                /// The end check comes before the increase, so Ended fires one tick after the leg
                /// reaches its end. Example: duration 1.0 with steps of 0.4: 0.4, 0.8, 1.2 (clamped
                /// to the end point), then the fourth tick sets timer to 1.0 and raises Ended.
                /// </summary>
                public void Tick(float time)
                {
                    if (ended)
                    {
                        return;
                    }

                    if (timer >= duration)
                    {
                        ended = true;
                        timer = duration;
                        if (Ended != null)
                        {
                            // If the handler restarts this transition, the Lerp below uses the new
                            // direction and zeroed timer, which for a backward restart still gives
                            // end.
                            Ended(reversed);
                        }
                    }
                    else
                    {
                        timer += time;
                    }

                    if (reversed)
                    {
                        Interpolated = Vector3.Lerp(start, end, 1 - Mathf.Clamp01(timer / duration));
                    }
                    else
                    {
                        Interpolated = Vector3.Lerp(start, end, Mathf.Clamp01(timer / duration));
                    }
                }
            }

            /// <summary>
            /// World-axis offsets added to semanticalParent's position; no point has a non-zero y.
            /// </summary>
            private static class Points
            {
                public static readonly Vector3 ObservationCenter = new Vector3(0, 0, 2.35f);
                public static readonly Vector3 ObservationBed1 = new Vector3(3.98f, 0, 0.14f);
                public static readonly Vector3 ObservationBed2 = new Vector3(-1.42f, 0.0f, 0.14f);
                public static readonly Vector3 ObservationBed3 = new Vector3(-3.35f, 0.0f, 0.14f);
                public static readonly Vector3 InvestigationCenter = new Vector3(-1.48f, 0f, 2.34f);
                public static readonly Vector3 Investigation1 = new Vector3(-0.71f, 0, 2.77f);
                public static readonly Vector3 Investigation2 = new Vector3(5.26f, 0, -0.09f);
                public static readonly Vector3 Investigation3 = new Vector3(-5.12f, 0, -1.19f);
            }
        }
    }
}
