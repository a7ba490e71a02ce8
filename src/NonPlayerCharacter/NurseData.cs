using System;
using PelnoLor;
using PelnoLor.Options.Config;
using PelnoLor.Serialization;
using PelnoLor.UI.Popups;
using PelnoLor.UI.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace NonPlayerCharacter {
    [Serializable]
    public class NurseData : NPCData {

        #region Constructors
        public NurseData(NPCGenders gender) : base(gender, NPCAge.Adult) {

        }
        #endregion /Constructors
    }
}
