using System;

namespace PelnoLor.Medicine.Data
{
    /// <summary>
    /// Delegate to realize a callback with a sender.
    /// </summary>
    public delegate void MedicineDataCallback(MedicineData sender);
}
