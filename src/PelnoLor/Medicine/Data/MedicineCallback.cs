using System;

namespace PelnoLor.Medicine.Data
{
    /// <summary>
    /// Delegate to realize a callback without arguments.
    /// </summary>
    public delegate void MedicineCallback();
}
