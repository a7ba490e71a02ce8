/*
 * The process list of one owner (e.g. an NPC): processes are added and removed with events, the
 * current process is the first one that is still pending, and the list is saved through Jsonable
 * items so that every process comes back as its own type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Json;
using PelnoLor.Processes;
using UnityEngine;

namespace Alvario.Modules.Processes
{
    [Serializable]
    public class Processor : IProcessor<Process>, ISerializationCallbackReceiver
    {
        [HideInInspector, SerializeField]
        private JsonableList json;

        [NonSerialized]
        private List<Process> processes;

        public Processor()
        {
            this.json = new JsonableList();
            this.processes = new List<Process>();
        }

        public event ProcessorEvent Added;
        public event ProcessorEvent Removed;

        /// <summary>
        /// Gets the first process that is still pending: not aborted and, if it can be collected,
        /// not collected yet (an ended but uncollected process is still current).
        /// </summary>
        public Process Current
        {
            get { return this.processes.FirstOrDefault(p => !p.IsAborted && !IsCollected(p)); }
        }

        public int Count
        {
            get { return this.processes.Count; }
        }

        public void AddProcess(Process process)
        {
            if (process == null || this.processes.Contains(process))
            {
                return;
            }

            this.processes.Add(process);

            if (this.Added != null)
            {
                this.Added(this, process);
            }
        }

        public void RemoveProcess(Process process)
        {
            if (process == null || !this.processes.Remove(process))
            {
                return;
            }

            if (this.Removed != null)
            {
                this.Removed(this, process);
            }
        }

        public bool Contains(Process process)
        {
            return this.processes.Contains(process);
        }

        public U[] OfType<U>() where U : Process
        {
            return this.processes.OfType<U>().ToArray();
        }

        public U FirstOrDefault<U>() where U : Process
        {
            return this.processes.OfType<U>().FirstOrDefault();
        }

        public Process Find(int id)
        {
            return this.processes.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// Enumerates a copy, so a process may be removed while the list is walked.
        /// </summary>
        public IEnumerator<Process> GetEnumerator()
        {
            return this.processes.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public override string ToString()
        {
            return this.GetType().Name + "(" + string.Join(", ", this.processes.Select(p => p.ToString()).ToArray()) + ")";
        }

        private static bool IsCollected(Process process)
        {
            ICollectable collectable = process as ICollectable;
            return collectable != null && collectable.IsCollected;
        }

        public void OnBeforeSerialize()
        {
            this.json = new JsonableList();

            foreach (Process process in this.processes)
            {
                this.json.Add(process);
            }
        }

        public void OnAfterDeserialize()
        {
            this.processes = new List<Process>();

            if (this.json != null)
            {
                this.processes.AddRange(this.json.GetItems<Process>());
            }
        }
    }
}
