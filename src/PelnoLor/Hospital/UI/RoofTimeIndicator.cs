/*
 * Points the room time indicator at a doctor from the attached room's slot list: on each holder
 * change it takes the last DoctorData there and uses its parent Doctor. The NPC.PathStarted
 * subscription is added in Awake and removed in OnDestroy.
 */
using NonPlayerCharacter;
using System.Collections.Generic;
using System.Linq;

namespace PelnoLor.Hospital.UI
{
	public class RoofTimeIndicator : RoomTimeIndicator
	{
		private List<Doctor> doctors = new List<Doctor>();

		protected override void Awake()
		{
			base.Awake();
			NPC.PathStarted += OnAnimationPathStarted;
		}

		private void OnDestroy()
		{
			NPC.PathStarted -= OnAnimationPathStarted;
		}

		public override void AttachToRoom(HospitalRoom room)
		{
			this.room = room;
			room.Holder.HasChanged += OnHolderHasChanged;
		}

		protected override void OnHolderHasChanged()
		{
			DoctorData[] doctorDatas = room.Holder.Slots.OfType<DoctorData>();
			if(doctorDatas.Length == 0)
			{
				return;
			}

			// When several doctors are present, the last one in slot order is used.
			DoctorData doctorData = doctorDatas[doctorDatas.Length - 1];
			if(doctorData == null)
			{
				return;
			}

			myDoctor = doctorData.Parent as Doctor;
		}
	}
}
