/*
 * Per-room component that HospitalRoom adds to every built level room. Outside a tutorial, on every
 * game tick it ticks the processes of the NPCs its holder keeps (treatments, observations,
 * recoveries, trainings) and, for a pharmacy, the productions of the medicines made in it;
 * GameController's refresh of all NPC processes runs only every few seconds. During a tutorial the
 * global refresh on TutorialTick does that work instead.
 */
using System.Linq;
using Alvario.Modules.Processes;
using NonPlayerCharacter;
using PelnoLor.Hospital;
using PelnoLor.Medicine;
using UnityEngine;

namespace PelnoLor.Core
{
	public class RoomProcessController : MonoBehaviour
	{
		private HospitalRoom room;
		private bool isListening;

		public void Setup(HospitalRoom room)
		{
			this.room = room;

			if (!isListening)
			{
				GameController.Tick += PerformTick;
				isListening = true;
			}
		}

		private void OnDestroy()
		{
			if (isListening)
			{
				GameController.Tick -= PerformTick;
				isListening = false;
			}
		}

		/// <summary>
		/// Works on copies, since an ending process may remove itself or move its NPC out of the
		/// room while the tick runs.
		/// </summary>
		private void PerformTick(float deltaTime)
		{
			if (room == null || room.Data == null || room.Holder == null)
				return;

			foreach (NPCData npc in room.Holder.Slots.ToArray())
			{
				foreach (Process process in npc.Processor.ToArray())
				{
					process.Tick();
				}
			}

			if (room.Data.IsPharmacy)
			{
				foreach (MedicineData medicine in Medicines.Instance.GetInProductionByRoom(room.Data.Identifier))
				{
					if (medicine.Current != null)
						medicine.Current.Tick();
				}
			}
		}
	}
}
