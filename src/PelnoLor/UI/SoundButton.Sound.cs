/*
 * The sound part of SoundButton: TurnedOn is the state of its off switch (img_IconOff shows while
 * it is on), so TurnOn switches the game's sound off and TurnOff switches it back on, through
 * SoundManager as SettingsDialog's sound button does.
 */
namespace PelnoLor.UI
{
    public partial class SoundButton
    {
        private void TurnOn()
        {
            SoundManager.Instance.IsSoundEnabled = false;
        }

        private void TurnOff()
        {
            SoundManager.Instance.IsSoundEnabled = true;
        }
    }
}
