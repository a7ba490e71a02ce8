// Stand-in for the Unity engine: Coroutine, an iterator run by the frame loop step by step (what it yields says how long to wait).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Coroutine is an opaque handle with no members of its own, and the engine steps
    /// coroutines internally. In this stub the handle holds the iterator, its owner and the wait
    /// set by its last yield. FrameLoop steps it through Step and polls the IsReady methods.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            None,
            NextFrame,
            Seconds,
            FixedUpdate,
            EndOfFrame,
            Nested,
            Custom,
            Async
        }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal bool done;
        internal WaitKind kind;
        private int waitFrame;
        private double waitTime;
        private int waitFixedStep;
        private CustomYieldInstruction custom;
        private AsyncOperation operation;
        private List<Coroutine> waiters;
        private bool running;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            methodName = MethodNameOf(routine);
        }

        // "<Fade>d__12" (the compiler's iterator class) -> "Fade"
        private static string MethodNameOf(IEnumerator routine)
        {
            string typeName = routine.GetType().Name;
            int end = typeName.IndexOf('>');
            return typeName.StartsWith("<", StringComparison.Ordinal) && end > 1 ? typeName.Substring(1, end - 1) : typeName;
        }

        // Runs the iterator up to its next yield (or its end).
        internal void Step()
        {
            if (done || running)
            {
                return;
            }
            kind = WaitKind.None;
            custom = null;
            operation = null;
            object current;
            running = true;
            try
            {
                if (!routine.MoveNext())
                {
                    running = false;
                    Finish();
                    return;
                }
                current = routine.Current;
            }
            catch (Exception e)
            {
                running = false;
                Debug.LogException(e);
                Finish();
                return;
            }
            running = false;
            if (!done)
            {
                Wait(current);
            }
        }

        private void Wait(object instruction)
        {
            int frame = Time.frameCount;
            waitFrame = frame + 1;
            if (instruction is WaitForSeconds)
            {
                kind = WaitKind.Seconds;
                waitTime = Time.timeDouble + ((WaitForSeconds)instruction).m_Seconds;
            }
            else if (instruction is WaitForFixedUpdate)
            {
                kind = WaitKind.FixedUpdate;
                waitFixedStep = FrameLoop.FixedStepTarget();
            }
            else if (instruction is WaitForEndOfFrame)
            {
                kind = WaitKind.EndOfFrame;
                waitFrame = FrameLoop.EndOfFrameTarget();
            }
            else if (instruction is Coroutine)
            {
                WaitFor((Coroutine)instruction);
            }
            else if (instruction is CustomYieldInstruction)
            {
                // Checked once right away (that starts e.g. WaitForSecondsRealtime's clock), then each frame.
                kind = WaitKind.Custom;
                custom = (CustomYieldInstruction)instruction;
                try
                {
                    bool unused = custom.keepWaiting;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                }
            }
            else if (instruction is AsyncOperation)
            {
                kind = WaitKind.Async;
                operation = (AsyncOperation)instruction;
            }
            else if (instruction is IEnumerator)
            {
                WaitFor(owner.StartCoroutine((IEnumerator)instruction));
            }
            else
            {
                kind = WaitKind.NextFrame;
            }
        }

        private void WaitFor(Coroutine child)
        {
            if ((object)child == null || child.done || ReferenceEquals(child, this))
            {
                kind = WaitKind.NextFrame;
                return;
            }
            kind = WaitKind.Nested;
            if (child.waiters == null)
            {
                child.waiters = new List<Coroutine>();
            }
            child.waiters.Add(this);
        }

        // Whether the wait started by the last yield is over (checked by the frame loop after Update).
        internal bool IsReadyAfterUpdate()
        {
            if (Time.frameCount < waitFrame)
            {
                return false;
            }
            switch (kind)
            {
                case WaitKind.NextFrame:
                    return true;
                case WaitKind.Seconds:
                    return Time.timeDouble >= waitTime - 1e-6;
                case WaitKind.Custom:
                    try
                    {
                        return !custom.keepWaiting;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Finish();
                        return false;
                    }
                case WaitKind.Async:
                    return operation.isDone;
                default:
                    return false;
            }
        }

        internal bool IsReadyAfterFixedUpdate()
        {
            return kind == WaitKind.FixedUpdate && FrameLoop.fixedStepCount >= waitFixedStep;
        }

        internal bool IsReadyAtEndOfFrame()
        {
            return kind == WaitKind.EndOfFrame && Time.frameCount >= waitFrame;
        }

        private void Finish()
        {
            if (done)
            {
                return;
            }
            Remove();
            if (waiters != null)
            {
                foreach (Coroutine waiter in waiters)
                {
                    if (!waiter.done && waiter.kind == WaitKind.Nested)
                    {
                        waiter.Step();
                    }
                }
                waiters = null;
            }
        }

        internal void Stop()
        {
            if (!done)
            {
                Remove();
            }
        }

        private void Remove()
        {
            done = true;
            owner.m_Coroutines.Remove(this);
            FrameLoop.RemoveCoroutine(this);
        }
    }
}
