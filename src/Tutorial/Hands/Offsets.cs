/*
 * Maps hierarchy paths, written as object names joined by " > ", to fixed 2D offsets, and Get adds
 * a common downward shift to whichever offset applies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial.Hands
{
    internal class Offsets
    {
        /// <summary>
        /// Added to every result of Get, whether or not the name matched.
        /// </summary>
        private static readonly Vector2 topOffset = new Vector2(0, -10);
        private static readonly Vector2 leftRoomOffset = new Vector2(-30, 35);
        private static readonly Vector2 rightRoomOffset = new Vector2(30, 35);
        private static readonly Vector2 pinOffset = new Vector2(0, -48);

        /// <summary>
        /// Keys must equal the full path string exactly; several entries share the pin and
        /// room-side offsets defined above.
        /// </summary>
        private static readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>
        {
            {"panel_Guide", new Vector2(152.0f, -678.7f)},
            {$"PatientController > FirstPatient > canvas_PatientUI > panel_PinHandler > panel_DiseasePin", pinOffset},
            {$"PatientController > FirstPatient > canvas_PatientUI > panel_PinHandler > panel_ActivityPin", pinOffset},
            {$"PatientController > FirstPatient > canvas_PatientUI > panel_PinHandler > panel_EnclosedPin", pinOffset},
            {$"PatientController > SecondPatient > canvas_PatientUI > panel_PinHandler > panel_DiseasePin", pinOffset},
            {$"HospitalController > Hospital - 0 > HospitalLevel - Edit > Placeholder(right)", rightRoomOffset},
            {$"HospitalController > Hospital - 0 > HospitalLevel - Edit > Placeholder(left)", leftRoomOffset},

            {$"HospitalController > Hospital - 0 > HospitalLevel-1 > Placeholder(left)", leftRoomOffset},
            {$"HospitalController > Hospital - 0 > HospitalLevel-1 > GeneralMedicalPractice(left)", leftRoomOffset},
            {$"HospitalController > Hospital - 0 > HospitalLevel-1 > GeneralMedicalPractice(right)", rightRoomOffset},
            {$"HospitalController > Hospital - 0 > HospitalLevel-2 > Break(right)", rightRoomOffset},
            {$"HospitalController > Hospital - 0 > HospitalLevel-2 > Placeholder(left)", leftRoomOffset},
            {$"HospitalController > Hospital - 0 > HospitalLevel-2 > Pharmacy04(left)", leftRoomOffset},

            {$"HospitalController > Hospital - 0 > HospitalLevel-1 > GeneralMedicalPractice(right) > canvas_RoomUI > panel_PinHandler > panel_CabinetPin", pinOffset},

            {"UI > dialog_TransferPatients > panel_BackgroundDialog > btn_Close", new Vector2(-60, -60)},
        };

        public static Vector3 Get(string name)
        {
            Vector2 result = topOffset;
            Vector2 offset = Vector3.zero;
            // An unmatched name contributes no offset of its own.
            if (!offsets.TryGetValue(name, out offset))
                offset = Vector3.zero;

            // For example, "panel_Guide" gives (152, -688.7), a pin path gives (0, -58), and any
            // other name gives (0, -10); the Vector2 sum becomes a Vector3 with a z of zero.
            return offset + result;
        }
    }
}
