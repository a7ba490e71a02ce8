using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Alvario.Modules.AdvancedEncryption;
using Alvario.Modules.ChecksumChecker;
using Alvario.Modules.Core;
using Alvario.Modules.SaveLoad;
using PelnoLor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class SaveLoadTests : IDisposable
    {
        private static string SaveFile => Application.persistentDataPath + "/saveGame.txt";
        private static string BackupFile => Application.persistentDataPath + "/saveGame_backup.txt";

        // Takes the save modules out of the manager without disposing them (the game's own go back in afterwards).
        private static void RemoveModules()
        {
            var modules = (IDictionary)typeof(ModuleManager).GetField("Modules", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            modules.Remove(typeof(ISaveLoadModule));
            modules.Remove(typeof(IChecksumCheckerModule));
            modules.Remove(typeof(IAdvancedEncryptionModule));
        }

        // Builds and registers the save module the way GameController.Awake does.
        private static SaveLoadAndBackup Register()
        {
            RemoveModules();

            var saveLoadModule = new SaveLoadAndBackup("saveGame.txt", "saveGame_backup.txt", GlobalConstants.SecretKey);
            ModuleManager.RegisterModule<ISaveLoadModule>(saveLoadModule);
            IChecksumCheckerModule checksumCheckerModule = new ChecksumCheckerModule();
            ModuleManager.RegisterModule<IChecksumCheckerModule>(checksumCheckerModule);
            IAdvancedEncryptionModule encryption = new AdvancedEncryptionModule(GlobalConstants.SecretKey, AdvancedEncryptionModule.Cryptors.AES);
            ModuleManager.RegisterModule<IAdvancedEncryptionModule>(encryption);
            saveLoadModule.UseEncryption(encryption);
            saveLoadModule.UseKeyHashing(checksumCheckerModule);
            return saveLoadModule;
        }

        // The game's own modules (the booted game shares the process), put back after each test.
        private readonly ISaveLoadModule gameSaveLoad = ModuleManager.GetModule<ISaveLoadModule>();
        private readonly IChecksumCheckerModule gameChecksums = ModuleManager.GetModule<IChecksumCheckerModule>();
        private readonly IAdvancedEncryptionModule gameEncryption = ModuleManager.GetModule<IAdvancedEncryptionModule>();

        private static void StartFresh()
        {
            PlayerPrefs.DeleteKey("SavedGameData");
            File.Delete(SaveFile);
            File.Delete(BackupFile);
        }

        // Leaves no save game of its own behind and gives the game its modules back.
        public void Dispose()
        {
            StartFresh();
            RemoveModules();
            if (gameSaveLoad != null)
            {
                ModuleManager.RegisterModule(gameSaveLoad);
                ModuleManager.RegisterModule(gameChecksums);
                ModuleManager.RegisterModule(gameEncryption);
            }
        }

        [Fact]
        public void SavesIntoAnEncryptedFileAndLoadsItAgain()
        {
            StartFresh();
            var module = Register();
            module.Set("Coins", 120);
            module.Set("Hospital - 0", "{\"levels\":[1]}");
            module.Save();

            Assert.DoesNotContain("levels", File.ReadAllText(SaveFile));

            // Without the copy in the PlayerPrefs, a new module reads the save game from the file.
            PlayerPrefs.DeleteKey("SavedGameData");
            var reloaded = Register();

            Assert.Same(reloaded, SaveHandler.Module);
            Assert.Equal(120, SaveHandler.Module.Get<int>("Coins"));
            Assert.Equal("{\"levels\":[1]}", SaveHandler.Module.Get<string>("Hospital - 0"));
        }

        // A fresh save module that has saved twice: 10 coins, then 20.
        private static SaveLoadAndBackup SavedTwice()
        {
            StartFresh();
            var module = Register();
            module.Set("Coins", 10);
            module.Save();
            module.Set("Coins", 20);
            module.Save();
            return module;
        }

        [Fact]
        public void LoadBackupBringsBackTheSaveBeforeTheLastOne()
        {
            var module = SavedTwice();

            module.LoadBackup();

            Assert.Equal(10, module.Get<int>("Coins"));
        }

        [Fact]
        public void ASaveWithoutChangesLeavesTheModuleCleanAndTheBackupAlone()
        {
            var module = SavedTwice();
            module.Save();

            Assert.False(module.IsDirty);
            module.LoadBackup();
            Assert.Equal(10, module.Get<int>("Coins"));
        }

        [Fact]
        public void ADamagedSaveKeepsTheGoodBackup()
        {
            var module = SavedTwice();

            // The damaged save fails to load and leaves the module loading, so its saves don't write.
            PlayerPrefs.SetString("SavedGameData", "damaged");
            module = Register();
            Assert.ThrowsAny<Exception>(() => module.Set("Coins", 30));
            module.Set("Coins", 30);
            module.Save();

            module.LoadBackup();
            Assert.Equal(10, module.Get<int>("Coins"));
        }
    }
}
