/*
 * Places a pharmacist character inside a hospital room, sets its Spine skin and looping animation
 * from the room data, and attaches a UI canvas showing either a room icon or an idle icon. SetRoom
 * drives the whole setup: it stores the room first, because SetPosition and CreateCanvas both read
 * it. If the room is not yet built or unlocked, the canvas stays hidden until the room's
 * BuildFinished event fires once.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Spine.Unity;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;

namespace NonPlayerCharacter
{
    public class Pharmacist : MonoBehaviour
    {
        public enum States
        {
            Work = 0,
            Idle = 1
        }

        /// <summary>
        /// Offsets keyed by room id; SetPosition takes only x and z from these, with y coming from
        /// the room.
        /// </summary>
        private static readonly Dictionary<string, Vector3> positions = new Dictionary<string, Vector3>
        {
            { "pharmacy_01", new Vector3(-12.16f,0,0.36f) },
            { "pharmacy_02", new Vector3(-11.36f,0,0.44f) },
            { "pharmacy_03", new Vector3(-14.52f,0,0.00f) },
            { "pharmacy_04", new Vector3(-11.61f,0,1.09f) },
            { "pharmacy_05", new Vector3(-10.88f,0,0.86f) },
            { "pharmacy_06", new Vector3(-12.07f,0,0.85f) },
            { "pharmacy_07", new Vector3(-12.10f,0,-0.77f) }
        };

        private const string skinBaseName = "FemaleNurseOfficer_";
        private const int possibleSkins = 4;
        private const string animationName = "pharma_01";

        [SerializeField]
        private string pharmacy;
        private GameObject canvas;
        private HospitalRoom room;

        public void SetRoom(HospitalRoom room)
        {
            this.room = room;
            this.SetPosition();
            // The room id picks the animation, for example "pharmacy_05" plays "pharma_05".
            this.pharmacy = room.Data.RoomId;

            SkeletonAnimation skeleton = this.GetComponentInAnchestor<SkeletonAnimation>();
            skeleton.Skeleton.SetSkin(room.Data.Producer);
            skeleton.AnimationState.SetAnimation(0, this.pharmacy.Replace("pharmacy_", "pharma_"), true);
            this.CreateCanvas();
        }

        public void SetPosition()
        {
            // An unknown room id throws instead of leaving the character at a default position.
            if (!Pharmacist.positions.TryGetValue(this.room.Data.RoomId, out Vector3 position))
            {
                throw new ArgumentException("Unable to find position for " + this.room.Data.RoomId, "identifier");
            }
            Vector3 absolutePosition = new Vector3(position.x, this.room.transform.position.y, position.z);

            if (this.room.Data.IsRight)
            {
                // Right-side rooms mirror the offset, so pharmacy_03 ends up at x = 14.52 instead
                // of -14.52.
                absolutePosition.x *= -1;
            }

            this.transform.localPosition = absolutePosition;
        }

        public static string PickSkinName()
        {
            // The integer upper bound is exclusive, so the suffix is 1 to 4, such as
            // "FemaleNurseOfficer_3".
            return Pharmacist.skinBaseName + UnityEngine.Random.Range(1, Pharmacist.possibleSkins + 1);
        }

        private void CreateCanvas()
        {
            this.canvas = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Staff/canvas_PharmacistUI"));
            this.canvas.transform.SetParent(this.transform, false);

            this.SetRoomIcon();
            // SetState always enables the canvas, so it must run before the DisableCanvas call
            // below for a hidden canvas to stay hidden.
            this.SetState(States.Idle);

            if (!this.room.Data.Builded || !this.room.Data.Unlocked)
            {
                this.room.Data.BuildFinished += this.ShowCanvas;
                this.DisableCanvas();
            }
        }

        private void SetRoomIcon()
        {
            Image roomImage = this.GetComponentInAnchestorsByName<Image>("img_RoomIcon");
            roomImage.sprite = SpriteResources.Instance.GetRoomIcon("pharmacy_04");
        }

        private void ShowCanvas(HospitalDataRoom data)
        {
            // Unsubscribing inside the handler makes it run once, for the first BuildFinished
            // only.
            this.room.Data.BuildFinished -= this.ShowCanvas;

            this.EnableCanvas();
        }

        public void EnableCanvas()
        {
            this.canvas.SetActive(true);
        }

        public void DisableCanvas()
        {
            this.canvas.SetActive(false);
        }

        public void SetState(States state)
        {
            // Any state change makes the canvas visible again, even one disabled while the room
            // was unbuilt.
            this.EnableCanvas();

            // Exactly one of the two icons is active for each state: the room icon for Work, the
            // idle icon for Idle.
            this.GetComponentInAnchestorsByName<Image>("img_RoomIcon").gameObject.SetActive(state.Equals(States.Work));
            this.GetComponentInAnchestorsByName<Image>("img_IdleIcon").gameObject.SetActive(state.Equals(States.Idle));
        }
    }
}
