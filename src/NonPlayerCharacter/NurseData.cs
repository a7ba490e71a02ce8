/*
 * Defines nurses as NPCs that are always created as adults, with only the gender chosen by the
 * caller.
 */
using System;
using PelnoLor;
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
