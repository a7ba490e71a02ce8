/*
 * Extends the save and load module contract with loading a backup.
 */
using UnityEngine;

using Alvario.Modules.Core;

namespace Alvario.Modules.SaveLoad
{
    interface ISaveLoadAndBackupModule : ISaveLoadModule, IModule
    {
        void LoadBackup();
    }
}
