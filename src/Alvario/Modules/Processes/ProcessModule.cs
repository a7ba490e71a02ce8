/*
 * Keeps the started processes and ticks them all on UpdateProcesses. A process hands itself over
 * when it starts (or is restored while still running) and takes itself away when it ends or is
 * aborted.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Alvario.Modules.Processes
{
    public class ProcessModule : IProcessModule
    {
        private static readonly bool log = false;

        private List<IProcessable> processes;

        public ProcessModule()
        {
            processes = new List<IProcessable>();
        }

        List<IProcessable> IProcessModule.Processes
        {
            get { return processes; }
            set { processes = value; }
        }

        void IProcessModule.AddProcess(IProcessable process)
        {
            if (process == null || processes.Contains(process))
            {
                return;
            }

            processes.Add(process);
        }

        void IProcessModule.RemoveProcess(IProcessable process)
        {
            processes.Remove(process);
        }

        /// <summary>
        /// Ticks a copy of the list, because a process that ends removes itself.
        /// </summary>
        public void UpdateProcesses()
        {
            foreach (IProcessable process in processes.ToArray())
            {
                process.Tick();
            }
        }

        public void OnRegister()
        {
            if (log) { Debug.Log("[ProcessModule: Registered!]"); }
        }

        public void OnGameInitialized()
        {
            if (log) { Debug.Log("[ProcessModule: " + processes.Count + " processes]"); }
        }

        public void Dispose()
        {
            processes.Clear();
        }
    }
}
