/*
 * A batch of medicine produced in a pharmacy slot, scheduled to start at a given time (right after
 * the batch queued before it). The ended batch is collected into the medicine stock.
 */
using System;
using PelnoLor.Processes;

namespace PelnoLor.Medicine
{
    [Serializable]
    public class Production : CollectableProcess
    {
        public Production(int duration, DateTime start)
            : base(duration, start)
        {
        }
    }
}
