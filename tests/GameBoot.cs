using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Alvario.Modules.Processes;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using PelnoLor;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Hospital.UI;
using PelnoLor.Processes;
using Tutorial;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>
	/// The game as the start joins it: the example's scene, run by the frame loop until GameController has built the
	/// hospital and runs. Started once per test run, in a fresh data folder; tests that use it are in [Collection("Engine")]
	/// and never reset the frame loop.
	/// </summary>
	internal static class GameBoot
	{
		private static GameController game;

		[ModuleInitializer]
		internal static void UseFreshDataFolder()
		{
			System.Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "hospital-game-tests-" + Guid.NewGuid().ToString("N")));
		}

		public static GameController Game
		{
			get
			{
				if (game == null)
				{
					game = Scene.Create();
					// The time request answers in real time.
					if (!Frames(f => { Thread.Sleep(2); return HospitalController.Instance.IsInitializing; }, 3000))
					{
						throw new InvalidOperationException("The start did not reach the hospital's building.");
					}
					// The Hospital prefab is engine content and comes back blank: its place is taken by an inactive hospital
					// object holding what the prefab holds (the lobby and the edit level, each with its facade), with the
					// facade shown as its Awake leaves it, which HospitalController.InitializeHospital would have made Active.
					var hospitalObject = new GameObject("Hospital - 0");
					hospitalObject.SetActive(false);
					Hospital hospital = hospitalObject.AddComponent<Hospital>();
					var lobby = new HospitalDataRoom();
					lobby.SetId("lobby", "center", -1);
					typeof(Hospital).GetProperty("Data").SetValue(hospital, new HospitalData(lobby));
					HospitalLobby lobbyRoom = WithFacade("Lobby", "building_front_lobby", hospitalObject).AddComponent<HospitalLobby>();
					lobbyRoom.Hospital = hospital;
					lobbyRoom.SetData(lobby);
					typeof(Hospital).GetProperty("Lobby").SetValue(hospital, lobbyRoom);
					typeof(Hospital).GetField("editLevel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hospital,
						WithFacade("HospitalLevel", "building_front_floor", hospitalObject).AddComponent<HospitalLevel>());
					typeof(Hospital).GetProperty("IsFaccedeVisible").SetValue(hospital, true);
					typeof(HospitalController).GetProperty("Active").SetValue(HospitalController.Instance, hospital);
					typeof(HospitalController).GetProperty("IsInitialized").SetValue(HospitalController.Instance, true);
					HospitalLevel.Width = 12f;
					if (!Frames(f => game.IsRunning, 100))
					{
						throw new InvalidOperationException("The start did not reach Running.");
					}
				}
				return game;
			}
		}

		// A part of the hospital prefab with its facade mesh, whose material is fully shown.
		private static GameObject WithFacade(string name, string facade, GameObject hospital)
		{
			var part = new GameObject(name);
			part.transform.SetParent(hospital.transform, false);
			var front = new GameObject(facade, typeof(MeshFilter), typeof(MeshRenderer));
			front.transform.SetParent(part.transform, false);
			Material material = Resources.Load<Material>("Materials/" + facade);
			material.SetFloat("_Alpha", 1f);
			front.GetComponent<MeshRenderer>().materials = new[] { material };
			return part;
		}

		/// <summary>
		/// A doctor in a room of the given id with the process started, as his and the room's prefabs (engine content)
		/// would hold them: inactive objects, the doctor's with the pin handler of his user interface.
		/// </summary>
		public static Doctor DoctorInRoom(string roomId, Process process)
		{
			var roomData = new HospitalDataRoom();
			roomData.SetId(roomId, "left", 1);
			DoctorData doctor = NPCFactory.CreateDoctorData(NPCGenders.Male);
			roomData.Holder.Add(doctor);
			var roomObject = new GameObject("room_" + roomId);
			roomObject.SetActive(false);
			HospitalRoom room = roomObject.AddComponent<HospitalRoom>();
			typeof(HospitalRoom).GetProperty("Data").SetValue(room, roomData);
			var doctorObject = new GameObject("Doctor");
			doctorObject.SetActive(false);
			new GameObject("canvas_DoctorUI").AddComponent<DoctorPinHandler>().transform.SetParent(doctorObject.transform, false);
			Doctor npc = doctorObject.AddComponent<Doctor>();
			typeof(NPC).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(npc, doctor);
			doctor.Parent = npc;
			npc.SetCurrentRoom(room);
			doctor.Processor.AddProcess(process);
			process.Start();
			return npc;
		}

		internal static GameObject Child(GameObject parent, string name, params System.Type[] components)
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform);
			foreach (System.Type type in components)
			{
				child.AddComponent(type);
			}
			return child;
		}

		/// <summary>A dialog as the scene holds it: its named children first, then the component (Awake looks them up).</summary>
		internal static T Dialog<T>(string name, params (string, System.Type[])[] children) where T : PelnoLor.UI.Dialog
		{
			if (PelnoLor.UI.DialogContainer.Instance == null)
			{
				new GameObject("UI").AddComponent<PelnoLor.UI.DialogContainer>();
			}
			var dialog = new GameObject(name);
			foreach ((string child, System.Type[] components) in children)
			{
				Child(dialog, child, components);
			}
			return dialog.AddComponent<T>();
		}

		/// <summary>Takes the doctor of DoctorInRoom out of NPCController and destroys him and his room.</summary>
		public static void RemoveDoctor(Doctor npc)
		{
			NPCController.Instance.Remove(npc);
			UnityEngine.Object.DestroyImmediate(npc.CurrentRoom.gameObject);
			UnityEngine.Object.DestroyImmediate(npc.gameObject);
		}

		/// <summary>Runs the check with no tutorial loaded (as for a returning player), then puts the loaded one back.</summary>
		public static void OutsideTutorial(Action check)
		{
			FieldInfo config = typeof(Controller).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance);
			object loaded = config.GetValue(Controller.Instance);
			config.SetValue(Controller.Instance, null);
			try
			{
				check();
			}
			finally
			{
				config.SetValue(Controller.Instance, loaded);
			}
		}

		/// <summary>Runs frames until the condition holds (at most max frames); returns whether it held.</summary>
		public static bool Frames(Func<int, bool> until, int max, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < max; i++)
			{
				if (until(i))
				{
					return true;
				}
				FrameLoop.Step(deltaTime);
			}
			return until(max);
		}
	}
}
