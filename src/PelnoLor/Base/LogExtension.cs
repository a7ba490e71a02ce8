/*
 * Writes a Unity debug log line that starts with the controller's runtime class name in brackets.
 */
using NonPlayerCharacter;
using UnityEngine;

namespace PelnoLor.Base
{
    public static class LogExtension
    {
        public static void Log(this NPCController controller, string message)
        {
            Debug.Log("[" + controller.GetType().Name + "] " + message);
        }
    }
}
