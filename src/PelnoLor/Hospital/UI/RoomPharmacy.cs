/*
 * Binds a room's pharmacy panel to its pharmacist and forwards idle, work and hide requests to it.
 * Setup stores the room and pharmacist, strips Unity's (Clone) suffix from the name, and mirrors
 * the panel in left rooms. The forwarding calls need a pharmacist set by Setup.
 */
using System;
using NonPlayerCharacter;
using UnityEngine;

namespace PelnoLor.Hospital.UI
{
	public class RoomPharmacy : PelnoLor.UI.UIItem
	{
		private HospitalRoom room;
		private NonPlayerCharacter.Pharmacist pharmacist;

		protected override void Awake()
		{
			base.Awake();
		}

		public void Setup(HospitalRoom room, NonPlayerCharacter.Pharmacist npc)
		{
			if (room == null) return;

			this.room = room;

			// With a null pharmacist the room is still stored, but the panel is neither renamed
			// nor mirrored.
			if (npc == null) return;

			this.pharmacist = npc;
			this.name = this.name.Replace("(Clone)", string.Empty);

			if (this.room.Data.IsLeft)
			{
				this.SetFlipped();
			}
		}

		private void SetFlipped()
		{
			transform.Rotate(new Vector3(0f, -180f, 0f));
		}

		public void SetIdle()
		{
			this.pharmacist.SetState(Pharmacist.States.Idle);
		}

		public void SetWork()
		{
			this.pharmacist.SetState(Pharmacist.States.Work);
		}

		public void Hide()
		{
			this.pharmacist.DisableCanvas();
		}
	}
}
