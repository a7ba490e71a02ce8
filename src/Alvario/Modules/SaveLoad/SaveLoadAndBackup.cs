/*
 * Save module with a backup file. It saves and loads like SaveLoadModule (the save game in the
 * PlayerPrefs and, encrypted, in a file under Application.persistentDataPath). Before each save
 * that writes, the save game stored so far is copied into the backup file beside it, so LoadBackup
 * brings back the state of the save before the last one.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace Alvario.Modules.SaveLoad
{
    using Debug = UnityEngine.Debug;

    public class SaveLoadAndBackup : SaveLoadModule, ISaveLoadAndBackupModule
    {
        private const string savedGameDataKey = "SavedGameData";

        private readonly string backupFileName;

        protected string backupPath { get { return Application.persistentDataPath + "/" + backupFileName; } }

        public SaveLoadAndBackup(string fileName, string backupFileName, string password) : base(fileName, password)
        {
            this.backupFileName = backupFileName;
        }

        public override void Save()
        {
            // Only a save that writes replaces the backup, see SaveLoadModule.Save.
            if (IsDirty && !IsLoading && PlayerPrefs.HasKey(savedGameDataKey))
            {
                File.WriteAllText(backupPath, PlayerPrefs.GetString(savedGameDataKey));
            }

            base.Save();
        }

        /// <summary>
        /// Replaces the current values with the ones of the backup file. The backup holds the save
        /// game as it was stored: encrypted when the module uses encryption, plain otherwise.
        /// </summary>
        public void LoadBackup()
        {
            if (!File.Exists(backupPath))
            {
                Debug.LogWarning("Unable to find a backup at '" + backupPath + "'!");
                return;
            }

            string backup = File.ReadAllText(backupPath);
            if (UsesEncryption)
            {
                LoadFromData(backup);
            }
            else
            {
                LoadFromData(Encoding.UTF8.GetBytes(backup));
            }
        }
    }
}
