using System.Collections.Generic;
using PelnoLor.Processes;
using Alvario.Modules.Processes;

namespace PelnoLor.Medicine
{
    /// <summary>
    /// Interface for medicine data which produces medicine.
    /// </summary>
    internal interface IMedicineData : IProcessor<Production>, IEnumerable<Production>
    {
        /// <summary>
        /// Gets the prototype.
        /// </summary>
        PelnoLor.Prototype.Medicine Prototype { get; }

        /// <summary>
        /// Gets the quality.
        /// </summary>
        PelnoLor.Prototype.MedicineQuality Quality { get; }
    }
}
