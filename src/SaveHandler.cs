/*
 * Static access point of the game code to the save game: Module is the save module registered with
 * the ModuleManager as ISaveLoadModule (GameController registers a SaveLoadAndBackup in Awake), or
 * null while none is registered.
 */
using Alvario.Modules.Core;
using Alvario.Modules.SaveLoad;

public static class SaveHandler
{
    public static SaveLoadModule Module
    {
        get { return ModuleManager.GetModule<ISaveLoadModule>() as SaveLoadModule; }
    }
}
