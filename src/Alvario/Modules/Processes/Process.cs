/*
 * A timed process on the UTC clock (the game's GlobalTime): it is created with a duration, started
 * now or at a scheduled start time, and ends once its end time has passed on a Tick. Time can be
 * reduced or skipped, the process can be paused, resumed and aborted, and every change is raised as
 * an event. Started processes are ticked by the registered IProcessModule. Only the fields are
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
            this.isScheduled = false;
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
            this.id = Math.Abs(Guid.NewGuid().GetHashCode());
            this.duration = duration;
            this.creationTime = start.Ticks;
            this.startTime = start.Ticks;
            this.endTime = start.AddSeconds(duration).Ticks;
            this.isScheduled = true;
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
            get { return this.id; }
        }

        public int Duration
        {
            get { return this.duration; }
        }

        public DateTime CreationTime
        {
            get { return new DateTime(this.creationTime, DateTimeKind.Utc); }
        }

        public DateTime StartTime
        {
            get { return new DateTime(this.startTime, DateTimeKind.Utc); }
        }

        public DateTime EndTime
        {
            get { return new DateTime(this.endTime, DateTimeKind.Utc); }
        }

        public bool HasStarted
        {
            get { return this.hasStarted; }
        }

        public bool HasEnded
        {
            get { return this.hasEnded; }
        }

        public bool IsPaused
        {
            get { return this.isPaused; }
        }

        public bool IsAborted
        {
            get { return this.isAborted; }
        }

        /// <summary>
        /// Gets whether the process has started and is neither paused, ended nor aborted.
        /// </summary>
        public bool IsRunning
        {
            get { return this.hasStarted && !this.hasEnded && !this.isPaused && !this.isAborted; }
        }

        /// <summary>
        /// Gets whether the process has started and its end is still open (paused counts as open).
        /// </summary>
        public bool IsOpenEnd
        {
            get { return this.hasStarted && !this.hasEnded && !this.isAborted; }
        }

        /// <summary>
        /// Gets whether the end time has passed on the clock, whether or not a Tick noticed it.
        /// </summary>
        public bool IsEndtimeOver
        {
            get { return this.Now.Ticks >= this.endTime; }
        }

        /// <summary>
        /// Gets the remaining seconds: the full duration before the start, the time left until the
        /// end time while started (frozen while paused), and -1 once the process is over.
        /// </summary>
        public float Remaining
        {
            get
            {
                if (this.hasEnded || this.isAborted)
                {
                    return -1f;
                }

                if (!this.hasStarted)
                {
                    return this.duration;
                }

                long reference = this.isPaused ? this.pauseTime : this.Now.Ticks;
                return Math.Max(0f, (float)TimeSpan.FromTicks(this.endTime - reference).TotalSeconds);
            }
        }

        /// <summary>
        /// Gets the progress from 0 (not started) to 1 (ended).
        /// </summary>
        public float Normalized
        {
            get
            {
                if (this.hasEnded)
                {
                    return 1f;
                }

                if (!this.hasStarted || this.isAborted)
                {
                    return 0f;
                }

                if (this.duration <= 0)
                {
                    return 1f;
                }

                return Mathf.Clamp01(1f - this.Remaining / this.duration);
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
            if (this.isAborted || this.hasEnded)
            {
                return;
            }

            if (this.hasStarted)
            {
                this.Register(true);
                return;
            }

            if (!this.isScheduled)
            {
                DateTime now = this.Now;
                this.startTime = now.Ticks;
                this.endTime = now.AddSeconds(this.duration).Ticks;
            }

            this.hasStarted = true;
            this.Register(true);
            this.OnStarted();

            this.Fire(this.Started);
            this.Tick();
        }

        /// <summary>
        /// Advances the process on the clock: it ends once the end time has passed, otherwise its
        /// listeners are refreshed.
        /// </summary>
        public void Tick()
        {
            if (!this.IsRunning)
            {
                return;
            }

            if (this.IsEndtimeOver)
            {
                this.End();
                return;
            }

            this.OnTick();

            if (this.IsRunning)
            {
                this.Fire(this.Refreshed);
            }
        }

        public void Pause()
        {
            if (!this.IsRunning)
            {
                return;
            }

            this.pauseTime = this.Now.Ticks;
            this.isPaused = true;
            this.Fire(this.Paused);
        }

        /// <summary>
        /// Resumes a paused process; its end time moves by the time it was paused.
        /// </summary>
        public void Resume()
        {
            if (!this.isPaused)
            {
                return;
            }

            long paused = Math.Max(0L, this.Now.Ticks - this.pauseTime);
            this.endTime += paused;
            this.isPaused = false;
            this.OnResumed((float)TimeSpan.FromTicks(paused).TotalSeconds);
            this.Fire(this.Resumed);
            this.Tick();
        }

        /// <summary>
        /// Stops the process for good without ending it, so it raises Aborted and never Ended.
        /// </summary>
        public void Abort()
        {
            if (this.hasEnded || this.isAborted)
            {
                return;
            }

            this.isAborted = true;
            this.Register(false);
            this.Fire(this.Aborted);
        }

        /// <summary>
        /// Moves the end time the given seconds closer; the process ends at once when that passes
        /// its end.
        /// </summary>
        public void ReduceTime(float seconds)
        {
            if (seconds <= 0f || this.hasEnded || this.isAborted)
            {
                return;
            }

            this.endTime -= TimeSpan.FromSeconds(seconds).Ticks;

            if (this.TimeReduced != null)
            {
                this.TimeReduced(this, seconds);
            }

            this.Tick();
        }

        /// <summary>
        /// Skips the given seconds of the process, e.g. its whole remaining time.
        /// </summary>
        public void Skip(float seconds)
        {
            this.ReduceTime(seconds);
        }

        /// <summary>
        /// Restarts the timer at the given time with the full duration, e.g. to queue a batch
        /// right after the one before it.
        /// </summary>
        public void RefreshTimer(DateTime start)
        {
            if (this.hasEnded || this.isAborted)
            {
                return;
            }

            this.startTime = start.Ticks;
            this.endTime = start.AddSeconds(this.duration).Ticks;
            this.isScheduled = true;

            if (this.isPaused)
            {
                this.pauseTime = this.Now.Ticks;
            }

            this.Fire(this.Refreshed);
        }

        /// <summary>
        /// Ends the process now, whether or not its time is over (a process that did not start yet
        /// counts as started).
        /// </summary>
        public void SetToEnd()
        {
            if (this.hasEnded || this.isAborted)
            {
                return;
            }

            long now = this.Now.Ticks;
            if (this.endTime > now)
            {
                this.endTime = now;
            }

            this.hasStarted = true;
            this.isPaused = false;
            this.End();
        }

        /// <summary>
        /// Raises the event that belongs to the current state again, so that listeners attached
        /// after loading catch up: Ended for an ended process, Aborted for an aborted one, and
        /// Started (plus Paused) for one that is still open.
        /// </summary>
        public virtual void InvokeBaseEvents()
        {
            if (!this.hasStarted)
            {
                return;
            }

            if (this.hasEnded)
            {
                this.Fire(this.Ended);
                return;
            }

            if (this.isAborted)
            {
                this.Fire(this.Aborted);
                return;
            }

            this.Register(true);
            this.Fire(this.Started);

            if (this.isPaused)
            {
                this.Fire(this.Paused);
            }
        }

        public override string ToString()
        {
            return this.GetType().Name + "(Id = " + this.id + ", Duration = " + this.duration + ", Remaining = " + this.Remaining
                + ", HasStarted = " + this.hasStarted + ", HasEnded = " + this.hasEnded + ", IsPaused = " + this.isPaused
                + ", IsAborted = " + this.isAborted + ")";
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
            this.hasEnded = true;
            this.Register(false);
            this.Fire(this.Ended);
        }

        private void Fire(ProcessEvent e)
        {
            if (e != null)
            {
                e(this);
            }
        }

        /// <summary>
        /// Hands the process to the registered process module (which ticks it) or takes it away.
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
            if (this.IsOpenEnd)
            {
                this.Register(true);
            }
        }

        #endregion
    }
}
