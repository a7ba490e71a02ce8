/*
 * Base of the pins shown over NPCs and rooms. The pin handler that spawned a pin sets its type and
 * handler; Setup hands the pin its owner to customize itself (icon, sound), and a tap on the pin's
 * button is passed on to the handler.
 */
using System;
using System.Collections.Generic;
using PelnoLor.Processes;
using UnityEngine;
using UnityEngine.UI;
using Alvario.Modules.Processes;

namespace PelnoLor.Hospital.UI
{
    public abstract class Pin : MonoBehaviour, IProcessListener
    {
        [SerializeField]
        protected Image icon;

        [SerializeField]
        protected Image underlay;

        private readonly List<Process> processes = new List<Process>();

        /// <summary>
        /// Gets or sets the handler that spawned this pin and handles its clicks.
        /// </summary>
        public PinHandler Handler { get; set; }

        /// <summary>
        /// Gets the kind of this pin.
        /// </summary>
        public PinTypes Type { get; internal set; }

        protected virtual void Awake()
        {
            Button button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(OnClick);
            }
        }

        protected virtual void OnDestroy()
        {
            foreach (Process process in processes.ToArray())
            {
                DetachFrom(process);
            }
        }

        /// <summary>
        /// Customizes the pin for its owner (e.g. the patient data or the pin handler).
        /// </summary>
        public void Setup(object owner)
        {
            Customize(owner);
        }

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

        protected abstract void Customize(object obj);

        protected abstract void ListenTo(Process process, bool listen);

        private void OnClick()
        {
            if (Handler != null)
            {
                Handler.PerformClick();
            }
        }
    }
}
