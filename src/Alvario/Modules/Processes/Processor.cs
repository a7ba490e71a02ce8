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
            json = new JsonableList();
            processes = new List<Process>();
        }

        public event ProcessorEvent Added;
        public event ProcessorEvent Removed;

        /// <summary>
        /// Gets the first process that is still pending: not aborted and, if it can be collected,
        /// not collected yet (an ended but uncollected process is still current).
        /// </summary>
        public Process Current
        {
            get { return processes.FirstOrDefault(p => !p.IsAborted && !IsCollected(p)); }
        }

        public int Count
        {
            get { return processes.Count; }
        }

        public void AddProcess(Process process)
        {
            if (process == null || processes.Contains(process))
            {
                return;
            }

            processes.Add(process);

            if (Added != null)
            {
                Added(this, process);
            }
        }

        public void RemoveProcess(Process process)
        {
            if (process == null || !processes.Remove(process))
            {
                return;
            }

            if (Removed != null)
            {
                Removed(this, process);
            }
        }

        public bool Contains(Process process)
        {
            return processes.Contains(process);
        }

        public U[] OfType<U>() where U : Process
        {
            return processes.OfType<U>().ToArray();
        }

        public U FirstOrDefault<U>() where U : Process
        {
            return processes.OfType<U>().FirstOrDefault();
        }

        public Process Find(int id)
        {
            return processes.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// Enumerates a copy, so a process may be removed while the list is walked.
        /// </summary>
        public IEnumerator<Process> GetEnumerator()
        {
            return processes.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static bool IsCollected(Process process)
        {
            ICollectable collectable = process as ICollectable;
            return collectable != null && collectable.IsCollected;
        }

        public void OnBeforeSerialize()
        {
            json = new JsonableList();

            foreach (Process process in processes)
            {
                json.Add(process);
            }
        }

        public void OnAfterDeserialize()
        {
            processes = new List<Process>();

            if (json != null)
            {
                processes.AddRange(json.GetItems<Process>());
            }
        }
    }
}
