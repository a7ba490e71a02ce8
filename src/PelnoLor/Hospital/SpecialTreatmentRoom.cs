using PelnoLor.Prototype;
using NonPlayerCharacter;

namespace PelnoLor.Hospital
{
	public class SpecialTreatmentRoom : HospitalRoom
	{
		public SpecialTreatmentRoom() : base() { }

		protected override void Awake()
		{
			base.Awake();
			NPC.LeaveRoom += OnLeaveRoom;
		}

		/// <summary>
		/// Called when a <see cref="NPC.NPCEvent"/> with the LeaveRoom event is called.
		/// </summary>
		/// <param name="trigger">Trigger.</param>
		private void OnLeaveRoom(NPC trigger)
		{
			if(Holder.Slots.Contains(trigger.Data))
			{
				Data.InitializeRestPeriod((int)Constants.Instance.Get("ChiefDoctorCoolDown"));
			}
		}

		public void SkipCurrentBreak()
		{
			Data.EndRestPeriod();
		}
	}
}
