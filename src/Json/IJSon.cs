using System;
using UnityEngine;

namespace Json
{
    /// <summary>
    /// JSon interface.
    /// </summary>
    internal interface IJSon : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Gets the referenced type.
        /// </summary>
        /// <value>The type of the referenced.</value>
        Type ReferencedType { get; }
        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <value>The object.</value>
        object Object { get; }
    }

}
