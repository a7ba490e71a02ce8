/*
 * Declares the event delegates for processes and an enumerable collection of Process items that
 * can be added, removed, searched by id or filtered by subtype, raising events on add and remove.
 */
using System.Collections.Generic;

namespace Alvario.Modules.Processes
{
    public delegate void ProcessEvent(Process p);
    public delegate void ProcessTimeEvent(Process p, float time);
    public delegate void ProcessorEvent(object sender, Process process);

    public interface IProcessor<T> : IEnumerable<T> where T : Process
    {
        event ProcessorEvent Added;
        event ProcessorEvent Removed;

        T Current { get; }
        int Count { get; }

        void AddProcess(T process);
        void RemoveProcess(T process);
        bool Contains(T process);

        U[] OfType<U>() where U : T;
        U FirstOrDefault<U>() where U : T;
        T Find(int id);
    }
}
