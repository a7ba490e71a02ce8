using UnityEngine;

namespace Alvario.Modules.ExceptionHandler
{
    /// <summary>
    /// Callback when an exception is analysed.
    /// </summary>
    public delegate void ExceptionCallback(ExceptionMessage exception);
}
