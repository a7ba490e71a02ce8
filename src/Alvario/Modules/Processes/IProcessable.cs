/*
 * Declares a timed process that can be started, ticked, paused, resumed, aborted or shortened,
 * with an event for each step and read-only state for timing and progress.
 */
using System;

namespace Alvario.Modules.Processes
{
    interface IProcessable
    {
        event ProcessEvent Started;
        event ProcessEvent Refreshed;
        event ProcessEvent Paused;
        event ProcessEvent Resumed;
        event ProcessEvent Aborted;
        event ProcessEvent Ended;
        /// <summary>
        /// Also carries the number of seconds taken off the process.
        /// </summary>
        event ProcessTimeEvent TimeReduced;

        int Id { get; }

        bool IsRunning { get; }
        bool IsPaused { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        int Duration { get; }
        float Remaining { get; }
        float Normalized { get; }

        void Start();
        void Tick();
        void Pause();
        void Resume();
        void Abort();
        void ReduceTime(float seconds);
    }
}
