/*
 * Base of the UI panels that follow running processes (treatment, observation, recovery, pharmacy
 * slot). A panel attaches to processes, which hands their events to ListenTo, and detaches from
 * all of them when it is destroyed.
 */
using System;
using System.Collections.Generic;
using PelnoLor.Processes;
using Alvario.Modules.Processes;

namespace PelnoLor.UI
{
    public abstract class ProcessListenerUserInterface : UIItem, IProcessListener
    {
        private readonly List<Process> processes = new List<Process>();

        public bool IsAttachedTo(Process process)
        {
            return processes.Contains(process);
        }

        public void AttachTo(Process process)
        {
            if (process == null)
            {
                throw new ArgumentNullException("process");
            }

            if (IsAttachedTo(process))
            {
                return;
            }

            ListenTo(process, true);
            processes.Add(process);
        }

        public void DetachFrom(Process process)
        {
            if (process == null)
            {
                throw new ArgumentNullException("process");
            }

            if (!IsAttachedTo(process))
            {
                return;
            }

            ListenTo(process, false);
            processes.Remove(process);
        }

        protected virtual void OnDestroy()
        {
            foreach (Process process in processes.ToArray())
            {
                DetachFrom(process);
            }
        }

        /// <summary>
        /// Adds (listen) or removes the panel's handlers on the events of the process.
        /// </summary>
        protected abstract void ListenTo(Process process, bool listen);
    }
}
