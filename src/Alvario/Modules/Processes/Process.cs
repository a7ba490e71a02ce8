/*
 * A timed process on the UTC clock (the game's GlobalTime): it is created with a duration, started
 * now or at a scheduled start time, and ends once its end time has passed on a Tick. Time can be
 * reduced or skipped, the process can be paused, resumed and aborted, and every change is raised as
 * an event. Started processes are kept by the registered IProcessModule. Only the fields are
 * serialized, so JsonUtility restores a process with its times and state but without listeners.
 */
using System;
using UnityEngine;

using Alvario.Modules.Core;

namespace Alvario.Modules.Processes
{
    [Serializable]
    public abstract class Process : IProcessable, ISerializationCallbackReceiver
    {
        [SerializeField]
        private int id;

        [SerializeField]
        private int duration;

        [SerializeField]
        private long creationTime;

        [SerializeField]
        private long startTime;

        [SerializeField]
        private long endTime;

        [SerializeField]
        private long pauseTime;

        [SerializeField]
        private bool isScheduled;

        [SerializeField]
        private bool hasStarted;

        [SerializeField]
        private bool hasEnded;

        [SerializeField]
        private bool isPaused;

        [SerializeField]
        private bool isAborted;

        /// <summary>
        /// Creates a process that starts at the moment <see cref="Start"/> is called.
        /// </summary>
        /// <param name="duration">The duration in seconds.</param>
        protected Process(int duration)
            : this(duration, DateTime.UtcNow)
        {
            isScheduled = false;
        }

        /// <summary>
        /// Creates a process that is scheduled to start at the given time, e.g. the end of the
        /// process queued before it. <see cref="Start"/> keeps that start time, so a process whose
        /// start lies in the past has already run for the time in between.
        /// </summary>
        /// <param name="duration">The duration in seconds.</param>
        /// <param name="start">The scheduled start time (UTC).</param>
        protected Process(int duration, DateTime start)
        {
            id = Math.Abs(Guid.NewGuid().GetHashCode());
            this.duration = duration;
            creationTime = start.Ticks;
            startTime = start.Ticks;
            endTime = start.AddSeconds(duration).Ticks;
            isScheduled = true;
        }

        public event ProcessEvent Started;
        public event ProcessEvent Refreshed;
        public event ProcessEvent Paused;
        public event ProcessEvent Resumed;
        public event ProcessEvent Aborted;
        public event ProcessEvent Ended;
        public event ProcessTimeEvent TimeReduced;

        public int Id
        {
            get { return id; }
        }

        public int Duration
        {
            get { return duration; }
        }

        public DateTime CreationTime
        {
            get { return new DateTime(creationTime, DateTimeKind.Utc); }
        }

        public DateTime StartTime
        {
            get { return new DateTime(startTime, DateTimeKind.Utc); }
        }

        public DateTime EndTime
        {
            get { return new DateTime(endTime, DateTimeKind.Utc); }
        }

        public bool HasStarted
        {
            get { return hasStarted; }
        }

        public bool HasEnded
        {
            get { return hasEnded; }
        }

        public bool IsPaused
        {
            get { return isPaused; }
        }

        public bool IsAborted
        {
            get { return isAborted; }
        }

        /// <summary>
        /// Gets whether the process has started and is neither paused, ended nor aborted.
        /// </summary>
        public bool IsRunning
        {
            get { return hasStarted && !hasEnded && !isPaused && !isAborted; }
        }

        /// <summary>
        /// Gets whether the process has started and its end is still open (paused counts as open).
        /// </summary>
        public bool IsOpenEnd
        {
            get { return hasStarted && !hasEnded && !isAborted; }
        }

        /// <summary>
        /// Gets whether the end time has passed on the clock, whether or not a Tick noticed it.
        /// </summary>
        public bool IsEndtimeOver
        {
            get { return Now.Ticks >= endTime; }
        }

        /// <summary>
        /// Gets the remaining seconds: the full duration before the start, the time left until the
        /// end time while started (frozen while paused), and -1 once the process is over or its end
        /// time has passed (e.g. while the game was off), whether or not a Tick ended it.
        /// </summary>
        public float Remaining
        {
            get
            {
                if (hasEnded || isAborted)
                {
                    return -1f;
                }

                if (!hasStarted)
                {
                    return duration;
                }

                long reference = isPaused ? pauseTime : Now.Ticks;
                return reference >= endTime ? -1f : (float)TimeSpan.FromTicks(endTime - reference).TotalSeconds;
            }
        }

        /// <summary>
        /// Gets the progress from 0 (not started) to 1 (ended).
        /// </summary>
        public float Normalized
        {
            get
            {
                if (hasEnded)
                {
                    return 1f;
                }

                if (!hasStarted || isAborted)
                {
                    return 0f;
                }

                if (duration <= 0)
                {
                    return 1f;
                }

                return Mathf.Clamp01(1f - Remaining / duration);
            }
        }

        /// <summary>
        /// The clock every process runs on.
        /// </summary>
        protected DateTime Now
        {
            get { return DateTime.UtcNow; }
        }

        /// <summary>
        /// Starts the process. A process that was started before (e.g. restored from a save) is only
        /// handed to the process module again.
        /// </summary>
        public void Start()
        {
            if (isAborted || hasEnded)
            {
                return;
            }

            if (hasStarted)
            {
                Register(true);
                return;
            }

            if (!isScheduled)
            {
                DateTime now = Now;
                startTime = now.Ticks;
                endTime = now.AddSeconds(duration).Ticks;
            }

            hasStarted = true;
            Register(true);
            OnStarted();

            Fire(Started);
            Tick();
        }

        /// <summary>
        /// Advances the process on the clock: it ends once the end time has passed, otherwise its
        /// listeners are refreshed.
        /// </summary>
        public void Tick()
        {
            if (!IsRunning)
            {
                return;
            }

            if (IsEndtimeOver)
            {
                End();
                return;
            }

            OnTick();

            if (IsRunning)
            {
                Fire(Refreshed);
            }
        }

        public void Pause()
        {
            if (!IsRunning)
            {
                return;
            }

            pauseTime = Now.Ticks;
            isPaused = true;
            Fire(Paused);
        }

        /// <summary>
        /// Resumes a paused process; its end time moves by the time it was paused.
        /// </summary>
        public void Resume()
        {
            if (!isPaused)
            {
                return;
            }

            long paused = Math.Max(0L, Now.Ticks - pauseTime);
            endTime += paused;
            isPaused = false;
            OnResumed((float)TimeSpan.FromTicks(paused).TotalSeconds);
            Fire(Resumed);
            Tick();
        }

        /// <summary>
        /// Stops the process for good without ending it, so it raises Aborted and never Ended.
        /// </summary>
        public void Abort()
        {
            if (hasEnded || isAborted)
            {
                return;
            }

            isAborted = true;
            Register(false);
            Fire(Aborted);
        }

        /// <summary>
        /// Moves the end time the given seconds closer; the process ends at once when that passes
        /// its end.
        /// </summary>
        public void ReduceTime(float seconds)
        {
            if (seconds <= 0f || hasEnded || isAborted)
            {
                return;
            }

            endTime -= TimeSpan.FromSeconds(seconds).Ticks;

            if (TimeReduced != null)
            {
                TimeReduced(this, seconds);
            }

            Tick();
        }

        /// <summary>
        /// Skips the given seconds of the process, e.g. its whole remaining time.
        /// </summary>
        public void Skip(float seconds)
        {
            ReduceTime(seconds);
        }

        /// <summary>
        /// Restarts the timer at the given time with the full duration, e.g. to queue a batch
        /// right after the one before it.
        /// </summary>
        public void RefreshTimer(DateTime start)
        {
            if (hasEnded || isAborted)
            {
                return;
            }

            startTime = start.Ticks;
            endTime = start.AddSeconds(duration).Ticks;
            isScheduled = true;

            if (isPaused)
            {
                pauseTime = Now.Ticks;
            }

            Fire(Refreshed);
        }

        /// <summary>
        /// Ends the process now, whether or not its time is over (a process that did not start yet
        /// counts as started).
        /// </summary>
        public void SetToEnd()
        {
            if (hasEnded || isAborted)
            {
                return;
            }

            long now = Now.Ticks;
            if (endTime > now)
            {
                endTime = now;
            }

            hasStarted = true;
            isPaused = false;
            End();
        }

        /// <summary>
        /// Raises the event that belongs to the current state again, so that listeners attached
        /// after loading catch up: Ended for an ended process, Aborted for an aborted one, and
        /// Started (plus Paused) for one that is still open.
        /// </summary>
        public virtual void InvokeBaseEvents()
        {
            if (!hasStarted)
            {
                return;
            }

            if (hasEnded)
            {
                Fire(Ended);
                return;
            }

            if (isAborted)
            {
                Fire(Aborted);
                return;
            }

            Register(true);
            Fire(Started);

            if (isPaused)
            {
                Fire(Paused);
            }
        }

        public override string ToString()
        {
            return GetType().Name + "(Id = " + id + ", Duration = " + duration + ", Remaining = " + Remaining
                + ", HasStarted = " + hasStarted + ", HasEnded = " + hasEnded + ", IsPaused = " + isPaused
                + ", IsAborted = " + isAborted + ")";
        }

        /// <summary>
        /// Called once when the process starts, before Started is raised.
        /// </summary>
        protected virtual void OnStarted()
        {
        }

        /// <summary>
        /// Called on every Tick while the process runs and is not over.
        /// </summary>
        protected virtual void OnTick()
        {
        }

        /// <summary>
        /// Called when the process resumes, with the seconds it was paused.
        /// </summary>
        protected virtual void OnResumed(float pausedSeconds)
        {
        }

        private void End()
        {
            hasEnded = true;
            Register(false);
            Fire(Ended);
        }

        private void Fire(ProcessEvent e)
        {
            if (e != null)
            {
                e(this);
            }
        }

        /// <summary>
        /// Hands the process to the registered process module or takes it away.
        /// </summary>
        private void Register(bool register)
        {
            IProcessModule module = ModuleManager.GetModule<IProcessModule>();
            if (module == null)
            {
                return;
            }

            if (register)
            {
                module.AddProcess(this);
            }
            else
            {
                module.RemoveProcess(this);
            }
        }

        #region ISerializationCallbackReceiver

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// A restored process whose end is still open goes back to the process module.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (IsOpenEnd)
            {
                Register(true);
            }
        }

        #endregion
    }
}
