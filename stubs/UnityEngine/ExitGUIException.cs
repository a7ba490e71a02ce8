// Stand-in for the Unity engine: ExitGUIException (thrown by Unity's immediate-mode GUI to leave a GUI pass).
using System;

namespace UnityEngine
{
    public sealed class ExitGUIException : Exception
    {
    }
}
