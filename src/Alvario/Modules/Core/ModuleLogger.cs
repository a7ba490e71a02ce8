/*
 * Writes module messages to the Unity console, tagged with the module's class name in bold,
 * coloured rich text and filtered by LogLevel.
 */
using UnityEngine;

namespace Alvario.Modules.Core
{
    public static class ModuleLogger
    {
        /// <summary>
        /// Higher values give more output: 3 or more shows all three kinds, 2 drops Log, 1 keeps
        /// only errors, and 0 or below shows nothing.
        /// </summary>
        public static int LogLevel = 3;
        public static void Log(IModule module, string msg)
        {
            if (LogLevel < 3) return;
            string moduleName = $"[{module.GetType().Name}]";
            Debug.Log($"<color=#ffee11><b> {moduleName} </b></color> - <i>\"{msg}\"</i>");
        }

        public static void LogWarning(IModule module, string msg)
        {
            if (LogLevel < 2) return;
            string moduleName = $"[{module.GetType().Name}]";
            Debug.LogWarning($"<color=#ffa500><b> {moduleName} </b></color> - <i>\"{msg}\"</i>");
        }

        public static void LogError(IModule module, string msg)
        {
            if (LogLevel < 1) return;
            string moduleName = $"[{module.GetType().Name}]";
            Debug.LogError($"<color=#f23452><b> {moduleName} </b></color> - <i>\"{msg}\"</i>");
        }
    }
}
