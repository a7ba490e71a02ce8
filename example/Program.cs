// The start: plays Unity's part. It creates the game scene's root objects that the code finds (by Instance,
// GameObject.Find, FindObjectOfType, Camera.main) with the project's own components on them, runs the engine
// stand-in's frame loop, quits as a Unity player does (OnApplicationQuit, so the game saves) and prints where the
// game stands.
using System;
using System.Threading;
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Hospital;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
		Debug.Log("Data folder (save and PlayerPrefs): " + Application.persistentDataPath);

		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>().orthographic = true;
		camera.AddComponent<CameraControl>();

		new GameObject("EventSystem").AddComponent<EventSystem>();

		var hospital = new GameObject("HospitalController");
		var environment = new GameObject("Environment");
		environment.transform.SetParent(hospital.transform);
		new GameObject("statue").transform.SetParent(environment.transform);
		environment.AddComponent<PelnoLor.Hospital.Environment>();
		hospital.AddComponent<HospitalController>();

		new GameObject("PatientController");
		new GameObject("StaffController");
		new GameObject("UI").AddComponent<PrefabHolder>();

		new GameObject("GameController").AddComponent<GameController>();

		for (int i = 0; i < frames && !FrameLoop.QuitRequested; i++)
		{
			FrameLoop.Step();
			Thread.Sleep(2);
		}

		GameController game = GameController.Instance;
		Application.Quit();
		FrameLoop.Step();

		Console.WriteLine("--- after " + Time.frameCount + " frames (" + Time.time.ToString("0.0") + " s of game time)");
		Console.WriteLine("initialized: " + game.IsInitialized + ", building: " + game.IsBuilding + ", running: " + game.IsRunning);
		Player player = game.Player;
		foreach (Currencies currency in new[] { Currencies.SoftCurrency, Currencies.HardCurrency, Currencies.Books })
		{
			Console.WriteLine(currency + ": " + player.Get(currency));
		}
		Console.WriteLine("level " + (int)player.Level + ", xp " + (int)player.Xp + ", inventory level " + (int)player.InventoryLevel);
		return 0;
	}
}
