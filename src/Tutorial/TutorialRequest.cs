/*
 * Holds one tutorial's configuration data under its name. OpenPath gives the location of the JSON
 * file, and ResourcePath gives a path under Config/Tutorial; both data-container hooks are empty.
 */
using PelnoLor.Container;
using Newtonsoft.Json;

namespace Tutorial
{
    public class TutorialRequest : ProtectedDataContainer
    {
        #region Constants

        public const string URL = @"\\files.example\public\Games\EvvolorHospitalTower\02_Gamedesign\03_Balancing\Tutorial\";

        public string OpenPath => URL + Name + ".json";

        /// <summary>
        /// For a Name of "MainTutorial" this yields "Config/Tutorial/MainTutorial".
        /// </summary>
        public string ResourcePath => "Config/Tutorial/" + Name;

        #endregion

        #region Constructors

        public TutorialRequest(string name) : base(name)
        {
        }

        #endregion

        #region Data Container

        protected override void InitializeAfterDecrypt()
        {
        }

        protected override void TryToInitialize()
        {
        }

        #endregion
    }
}
