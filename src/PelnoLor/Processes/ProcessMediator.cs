/*
 * Mediates between the processes of the hospital and their observers (the tutorial): once the
 * hospital is built it follows the process lists of all NPCs and the building of all rooms, and
 * announces what happens to them with RegisterdEvent (sender and the name of the interaction,
 * e.g. "StartProcess", "CanCollectActivity").
 */
using System.Collections.Generic;
using Alvario.Modules.Processes;
using NonPlayerCharacter;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using Tutorial;

namespace PelnoLor.Processes
{
	/// <summary>
	/// All state is static and shared by every caller. The lists below only exist to keep each
	/// room, processor and process from being subscribed twice.
	/// </summary>
	public static class ProcessMediator
	{
		/// <summary>
		/// Delegate of the events on processes and rooms.
		/// </summary>
		public delegate void ProcessMediatorEvent(object sender, string eventName);

		/// <summary>
		/// Holds each registered process once. Register and Unregister keep it in step with the
		/// event subscriptions.
		/// </summary>
		private static readonly List<Process> processes = new List<Process>();
		/// <summary>
		/// Holds the processor of each followed NPC. An NPC leaving the hospital removes its
		/// processor again.
		/// </summary>
		private static readonly List<IProcessor<Process>> processors = new List<IProcessor<Process>>();
		/// <summary>
		/// Rooms are only ever added, never removed, so a room's build events stay followed.
		/// </summary>
		private static readonly List<HospitalDataRoom> rooms = new List<HospitalDataRoom>();
		/// <summary>
		/// Makes sure the static NPC and room events are subscribed only on the first call. The
		/// scan of existing rooms and NPCs below runs on every call, and the duplicate checks make
		/// repeats harmless.
		/// </summary>
		private static bool isInitialized;

		/// <summary>
		/// Raised with the process or room and the name of what happened to it.
		/// </summary>
		public static event ProcessMediatorEvent RegisterdEvent;

		/// <summary>
		/// Gets all processes of the NPCs.
		/// </summary>
		public static IEnumerable<Process> All
		{
			// Returns a copy, so callers can enumerate while processes are added or removed.
			get { return processes.ToArray(); }
		}

		/// <summary>
		/// Starts listening to the rooms and NPCs of the built hospital.
		/// </summary>
		public static void InitializeListeningToRooms()
		{
			if (!isInitialized)
			{
				NPC.Created += OnNPCCreated;
				NPC.LeftHospital += OnNPCLeft;
				HospitalRoom.Built += ListenTo;
				isInitialized = true;
			}

			if (HospitalController.Instance != null)
			{
				foreach (HospitalRoom room in HospitalController.Instance.AllRooms)
				{
					ListenTo(room);
				}
			}

			foreach (NPC npc in NPCController.Instance.All)
			{
				OnNPCCreated(npc);
			}
		}

		private static void ListenTo(HospitalRoom room)
		{
			if (room == null || room.Data == null || rooms.Contains(room.Data))
			{
				return;
			}

			rooms.Add(room.Data);
			// The lambdas pass the room, not the data, as sender. They map build start, ready and
			// finished onto StartProcess, EndProcess and CollectProcess, so observers see building
			// like a process. They are never unsubscribed.
			room.Data.BuildStarted += data => Fire(room, Interactions.StartProcess);
			room.Data.BuildReady += data => Fire(room, Interactions.EndProcess);
			room.Data.BuildFinished += data => Fire(room, Interactions.CollectProcess);
		}

		private static void OnNPCCreated(NPC npc)
		{
			if (npc == null || npc.Data == null || processors.Contains(npc.Data.Processor))
			{
				return;
			}

			IProcessor<Process> processor = npc.Data.Processor;
			processors.Add(processor);
			processor.Added += OnProcessAdded;
			processor.Removed += OnProcessRemoved;

			// Added only reports later processes, so the ones already in the processor are
			// registered here.
			foreach (Process process in processor)
			{
				Register(process);
			}
		}

		private static void OnNPCLeft(NPC npc)
		{
			if (npc == null || npc.Data == null || !processors.Contains(npc.Data.Processor))
			{
				return;
			}

			IProcessor<Process> processor = npc.Data.Processor;
			processors.Remove(processor);
			processor.Added -= OnProcessAdded;
			processor.Removed -= OnProcessRemoved;

			// Each process of the leaving NPC is unregistered, so its events stop reaching
			// observers.
			foreach (Process process in processor)
			{
				Unregister(process);
			}
		}

		private static void OnProcessAdded(object sender, Process process)
		{
			Register(process);
		}

		private static void OnProcessRemoved(object sender, Process process)
		{
			Unregister(process);
		}

		private static void Register(Process process)
		{
			if (process == null || processes.Contains(process))
			{
				return;
			}

			processes.Add(process);
			process.Started += OnProcessStarted;
			process.Ended += OnProcessEnded;

			// A Treatment is an ActivityProcess and, through CollectableProcess, an ICollectable.
			// It therefore gets all four groups of handlers.
			if (process is ActivityProcess)
			{
				(process as ActivityProcess).ActivityEnded += OnActivityEnded;
				(process as ActivityProcess).ActivityCollected += OnActivityCollected;
			}

			if (process is ICollectable)
			{
				(process as ICollectable).Collected += OnCollected;
			}

			if (process is Treatment)
			{
				(process as Treatment).RecievedMedicine += OnRecievedMedicine;
			}
		}

		private static void Unregister(Process process)
		{
			// Remove returns false for a process that was never registered, so its handlers are
			// left untouched.
			if (!processes.Remove(process))
			{
				return;
			}

			process.Started -= OnProcessStarted;
			process.Ended -= OnProcessEnded;

			if (process is ActivityProcess)
			{
				(process as ActivityProcess).ActivityEnded -= OnActivityEnded;
				(process as ActivityProcess).ActivityCollected -= OnActivityCollected;
			}

			if (process is ICollectable)
			{
				(process as ICollectable).Collected -= OnCollected;
			}

			if (process is Treatment)
			{
				(process as Treatment).RecievedMedicine -= OnRecievedMedicine;
			}
		}

		private static void OnProcessStarted(Process process)
		{
			Fire(process, Interactions.StartProcess);

			// A treatment that can take a medicine fires CanUseMedicine right after StartProcess.
			if (process is Treatment && (process as Treatment).IsMedicineAvailable)
			{
				Fire(process, Interactions.CanUseMedicine);
			}
		}

		private static void OnProcessEnded(Process process)
		{
			Fire(process, Interactions.EndProcess);
		}

		private static void OnActivityEnded(Process process)
		{
			Fire(process, Interactions.CanCollectActivity);
		}

		private static void OnActivityCollected(Process process)
		{
			Fire(process, Interactions.CollectActivity);
		}

		private static void OnCollected(ICollectable collectable)
		{
			Fire(collectable, Interactions.CollectProcess);
		}

		private static void OnRecievedMedicine(Process process)
		{
			Fire(process, Interactions.UseMedicine);
		}

		private static void Fire(object sender, Interactions interaction)
		{
			if (RegisterdEvent != null)
			{
				// The name is the enum member's ToString. For example,
				// Interactions.CanCollectActivity gives "CanCollectActivity".
				RegisterdEvent(sender, interaction.ToString());
			}
		}
	}
}
