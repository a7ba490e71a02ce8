/*
 * A batch of medicine produced in a pharmacy slot, scheduled to start at a given time (right after
 * the batch queued before it). The ended batch is collected into the medicine stock.
 */
using System;
using Alvario.Modules.Processes;
using PelnoLor.Processes;
using UnityEngine;

namespace PelnoLor.Medicine
{
    [Serializable]
    public class Production : Process, ICollectable
    {
        [SerializeField]
        private bool isCollected;

        public Production(int duration, DateTime start)
            : base(duration, start)
        {
        }

        public event CollectableCallback Collected;

        public bool IsCollected
        {
            get { return isCollected; }
        }

        public bool CanBeCollected
        {
            get { return HasEnded && !isCollected; }
        }

        public void Collect()
        {
            if (!CanBeCollected)
            {
                return;
            }

            isCollected = true;

            if (Collected != null)
            {
                Collected(this);
            }
        }
    }
}
