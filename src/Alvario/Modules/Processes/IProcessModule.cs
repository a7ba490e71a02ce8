/*
 * Declares a module that holds a settable list of processables, adds and removes them, and updates
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

using Alvario.Modules.Core;

namespace Alvario.Modules.Processes
{
    interface IProcessModule : IModule
    {
        List<IProcessable> Processes { get; set; }
        void AddProcess(IProcessable process);
        void RemoveProcess(IProcessable process);

        void UpdateProcesses();
    }
}
