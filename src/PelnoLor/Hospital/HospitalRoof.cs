/*
 * Positions a hospital's roof room and its NPCs and opens the doctors dialog on its training tab
 * when the roof is clicked. SetData must run before ReplaceNonPlayerCharacters or OnClick, since
 * both read Data, and Hospital must be set before OnClick. GetRandomPoint and
 * ReplaceNonPlayerCharacters use the same yOffset height, so walk points and snapped NPCs share
 * one level. Focus switches camera focus on and off on alternate calls.
 */
using PelnoLor.Hospital.Data;
using PelnoLor.Hospital.UI;
using NonPlayerCharacter;
using PelnoLor.UI;
using Tutorial;
using UnityEngine;

namespace PelnoLor.Hospital
{
    public class HospitalRoof : HospitalRoom
    {
        private const int unlockLevel = 7;

        public Hospital Hospital { get; set; }

        private static float GetX()
        {
            // A random sign times a magnitude in [5.5, 14] gives an x offset in [-14, -5.5] or
            // [5.5, 14], never near the room's centre.
            return (UnityEngine.Random.Range(0f, 1f) <= 0.5f ? -1 : 1) * UnityEngine.Random.Range(5.5f, 14f);
        }

        public void SetData(HospitalDataRoom data)
        {
            Data = data;
            // Links the slot holder back to the room data that owns it.
            Data.Holder.Parent = Data;
            this.GetComponentInAnchestorsByName<RoofTimeIndicator>("panel_DoctorWalkIndicator").AttachToRoom(this);
        } // SetData

        private const float innerSpace = .5f;
        private const float max = .9f;
        private const float yOffset = 5.6502976f;

        public Vector3 GetRandomPoint()
        {
            var pos = transform.position;
            var bounds = GetComponent<BoxCollider>().bounds;
            pos.x += GetX();
            pos.y += yOffset;
            // The z offset is within ±(0.9 × 6 × 0.5) = ±2.7.
            pos.z += UnityEngine.Random.Range(-max, max) * 6f * innerSpace;
            return pos;
        } // GetRandomPoint

        public void ReplaceNonPlayerCharacters()
        {
            var bottom = transform.position.y + yOffset;

            foreach (var npcData in Data.Holder.Slots)
            {
                // Slots whose NPC is not found are skipped.
                var npc = NPCController.Instance.Get<NPC>(npcData.Identifier);

                if (npc == null)
                    continue;

                var pos = npc.transform.position;
                pos.y = bottom;
                npc.SnapTo(pos);
            }
        }

        public override void OnClick(Vector3 pos)
        {
            if (Swap.IsEnabled)
                return;

            // While the facade is visible, a click only hides it.
            if (Hospital.IsFaccedeVisible)
                Hospital.HideFaccade();
            else
            {
                if (Build.Expected)
                    HitNothing();

                if (GameController.Instance.Player.Level < unlockLevel)
                    return;

                // Before the training tutorial has been played, the roof opens only while that
                // tutorial is the active one.
                if (!Controller.Instance.HasPlayed(Tutorials.Training))
                    if (!Controller.Instance.IsActive || !Controller.Instance.Current.Equals(Tutorials.Training))
                        return;

                var doctorsDialog = DialogContainer.Instance.Get<DoctorsDialog>();

                doctorsDialog.Open();
                doctorsDialog.SetActiveTab(DoctorTabTypes.Training);
            }
        }

        public override void OnDoubleClick(Vector3 pos)
        {
        }

        public void Focus()
        {
            if (HasFocus)
            {
                CameraControl.Instance.LeaveFocusMode(true);
                HasFocus = false;
            }
            else
            {
                // Centres on the roof canvas, raised by half the room height.
                CameraControl.Instance.EnterFocusMode(this.GetComponentInAnchestorsByName<RectTransform>("canvas_RoofUI").position.x, this.GetComponentInAnchestorsByName<RectTransform>("canvas_RoofUI").position.y + Height / 2f);
                HasFocus = true;
            }
        }
    }
}
