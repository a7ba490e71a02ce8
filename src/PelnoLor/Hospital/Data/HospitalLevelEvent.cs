using System;

namespace PelnoLor.Hospital.Data
{
    /// <summary>
    /// Delegate to handle an event like a new level was added.
    /// </summary>
    public delegate void HospitalLevelEvent(HospitalDataLevel level);
}
