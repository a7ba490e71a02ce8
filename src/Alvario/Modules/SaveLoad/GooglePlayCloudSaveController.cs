/*
 * Stand-in for the Google Play cloud save: Google Play's sign-in service is not here, so the player
 * is never signed in and the save game stays on this device. SaveToCloud only reports that.
 */
using UnityEngine;

namespace Alvario.Modules.SaveLoad
{
    public class GooglePlayCloudSaveController
    {
        private static GooglePlayCloudSaveController unique;

        private bool reportedNotSignedIn;

        private GooglePlayCloudSaveController()
        {
        }

        public static GooglePlayCloudSaveController Instance
        {
            get
            {
                if (unique == null)
                {
                    unique = new GooglePlayCloudSaveController();
                }
                return unique;
            }
        }

        public void SaveToCloud()
        {
            if (reportedNotSignedIn)
            {
                return;
            }

            reportedNotSignedIn = true;
            Debug.Log("[GooglePlayCloudSave] Not signed in, the save game stays on this device.");
        }
    }
}
