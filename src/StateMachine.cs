/*
 * A deterministic state machine with states of type T1 and input keys of type T2. Each transition
 * maps one (from, key) pair to one target state and carries a multicast Action that fires when the
 * transition is taken. Transitions and their events are registered first, Start sets the initial
 * state, and Perform then moves CurrentState along the matching transition. Lookups are linear
 * scans using Equals, so states and keys need meaningful equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StateMachine<T1, T2>
{
    
    readonly List<Transition<T1, T2>> transitions = new List<Transition<T1, T2>>();

    public StateMachine() { }

    public T1 CurrentState { get; private set; }

    public T1 StartState { get; private set; }

    public void Start(T1 state)
    {
        // Non-null references and value-type states are accepted. A start state with no outgoing
        // transition is only logged, not rejected, so AddTransition calls should come before
        // Start.
        if (state != null || typeof(T1).IsEnum == true)
        {
            if (transitions.Select(t => t.From).Contains(state) == false)
            {
                Debug.LogError("The start state '" + state + "' has no transitions!");
            }

            this.CurrentState = state;
            this.StartState = state;
        }
        else
        {
            throw new StateMachineException("Start state must not be null!");
        }
    }

    public void AddTransition(T1 from, T2 key, T1 to, params Action[] firedEvents)
    {
        // Adding the same (from, key, to) again merges its events into the existing transition. A
        // different target for an existing (from, key) throws: for example, (Idle, go, Run)
        // followed by (Idle, go, Walk).
        Transition<T1, T2> transition = this.GetTransition(from, key, to);
        if (transition != null)
        {
            foreach (Action action in firedEvents)
            {
                transition.AddEvent(action);
            }
        }
        else
        {
            if (transitions.Where(trans => trans.From.Equals(from)).Select(v => v.Key).Contains(key) == true)
            {
                throw new StateMachineException("There is already a transition from '" + from + "' with key '" + key + "'!"
                    + " There has to be only one possible transition for each state!");
            }

            this.transitions.Add(new Transition<T1, T2>(from, key, to, firedEvents));
        }
    }

    public void AddTransitionEvents(T1 from, T2 key, T1 to, params Action[] firedEvents)
    {
        Transition<T1, T2> transition = this.GetTransition(from, key, to);
        if (transition != null)
        {
            foreach (Action action in firedEvents)
            {
                transition.AddEvent(action);
            }
        }
        else
        {
            throw new StateMachineException("There is no transition (" + from + ", " + key + ", " + to + ") for StateMachine!");
        }
    }

    public void AddEventsToTransitions(T2 key, params Action[] firedEvents)
    {
        // Adds the events to every transition with this key, whatever its source state. If none
        // match, nothing happens.
        IEnumerable<Transition<T1, T2>> result = this.transitions.Where(t => t.Key.Equals(key));
        foreach (Transition<T1, T2> transition in result)
        {
            foreach (Action action in firedEvents)
            {
                transition.AddEvent(action);
            }
        }
    }

    public void ClearAllEvents()
    {
        // Only the events are removed; the transitions stay.
        foreach (Transition<T1, T2> transition in transitions)
        {
            transition.ClearEvents();
        }
    }

    public void Perform(T2 key)
    {
        // Example: with (Idle, go, Run) and CurrentState Idle, Perform(go) sets Run and fires its
        // events. Perform(stop) only logs and leaves the state at Idle.
        Transition<T1, T2> transition = this.transitions.Where(t => t.From.Equals(CurrentState) && t.Key.Equals(key)).FirstOrDefault();
        if (transition == null)
        {
            Debug.LogError("There is no transition from '" + CurrentState + "' with key '" + key + "'!");
            return;
        }

        // The state changes before the events run, so handlers read the new CurrentState.
        this.CurrentState = transition.To;
        transition.Trigger();
    }

    public StateMachine<T1, T2> Copy()
    {
        StateMachine<T1, T2> copy = new StateMachine<T1, T2>();
        copy.StartState = this.StartState;
        copy.CurrentState = this.CurrentState;

        foreach (Transition<T1, T2> transition in transitions)
        {
            // Only the structure is copied. The copy's transitions start with no events, so it
            // does not share this machine's handlers.
            copy.AddTransition(transition.From, transition.Key, transition.To, new Action[0]);
        }

        return copy;
    }


    Transition<T1, T2> GetTransition(T1 from, T2 key, T1 to)
    {
        return this.transitions.Where(t => t.From.Equals(from) && t.Key.Equals(key) && t.To.Equals(to)).FirstOrDefault();
    }

    class Transition<U1, U2>
    {
        public U1 From;
        public U2 Key;
        public U1 To;

		Action trigger;

        public Transition(U1 from, U2 key, U1 to, params Action[] trigger)
        {
            // Null endpoints are rejected here; the key is not checked.
            if (from == null)
            {
                throw new TransitionException("From must not be null!");
            }

            if (to == null)
            {
                throw new TransitionException("To must not be null!");
            }

            this.From = from;
            this.To = to;
            this.Key = key;

            // All given actions are chained into one multicast delegate and run in the order they
            // were added.
            foreach (Action action in trigger)
            {
                this.trigger += action;
            }
        }

        public void AddEvent(System.Action te)
        {
            trigger += te;
        }

        public void RemoveEvent(System.Action te)
        {
            trigger -= te;
        }

        public void ClearEvents()
        {
            trigger = null;
        }

        public void Trigger()
        {
            if (trigger != null)
            {
                trigger();
            }
        }

        /// <summary>
        /// Equality is by From, To and Key. The hash sums their hash codes, which matches that
        /// equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is Transition<U1, U2>)
            {
                Transition<U1, U2> other = obj as Transition<U1, U2>;

                return other.From.Equals(this.From) && other.To.Equals(this.To) && other.Key.Equals(this.Key);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return (this.From.GetHashCode() + this.To.GetHashCode() + this.Key.GetHashCode()).GetHashCode();
        }
    }

    /// <summary>
    /// Declared without an access modifier, so both nested exception types are private and outside
    /// code can catch them only as Exception.
    /// </summary>
    class TransitionException : Exception
    {
        public TransitionException(string message) : base(message) { }
    }

    class StateMachineException : Exception
    {
        public StateMachineException(string message) : base(message) { }
    }
}
