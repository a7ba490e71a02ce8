/*
 * A dialog type whose custom initialization step does nothing.
 */
using UnityEngine;

namespace PelnoLor.UI
{
    public class DoctorSkillInformationDialog
        :Dialog
    {
        protected override void InitializeCustom()
        {
            
        }
    }
}
