/*
 * Sits on the UI of an NPC or a room and gives access to the process listeners below it (pin
 * handlers, panels), hidden ones included.
 */
using UnityEngine;
using PelnoLor.Processes;

namespace PelnoLor.Hospital.UI
{
    public class ProcessListenersHolder : MonoBehaviour
    {
        /// <summary>
        /// Gets the first listener of the given type on this object or below it.
        /// </summary>
        public T Get<T>() where T : IProcessListener
        {
            return GetComponentInChildren<T>(true);
        }
    }
}
