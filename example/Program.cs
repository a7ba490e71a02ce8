// The start: plays Unity's part. It creates the game scene (Scene.cs), runs the engine stand-in's frame loop, quits
// as a Unity player does (OnApplicationQuit, so the game saves) and prints where the game stands.
// Usage: dotnet run --project example [frames]   (default 600 frames of 1/60 s)
using System;
using System.Threading;
using PelnoLor;
using PelnoLor.Core;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
		Debug.Log("Data folder (save and PlayerPrefs): " + Application.persistentDataPath);

		GameController game = Scene.Create();
		for (int i = 0; i < frames && !FrameLoop.QuitRequested; i++)
		{
			FrameLoop.Step();
			// Web requests (the time server) run on real time.
			Thread.Sleep(2);
		}

		Application.Quit();
		FrameLoop.Step();

		Console.WriteLine("--- after " + Time.frameCount + " frames (" + Time.time.ToString("0.0") + " s of game time)");
		Console.WriteLine("initialized: " + game.IsInitialized + ", building: " + game.IsBuilding + ", running: " + game.IsRunning);
		Player player = game.Player;
		foreach (Currencies currency in new[] { Currencies.SoftCurrency, Currencies.HardCurrency, Currencies.Books })
		{
			Console.WriteLine(currency + ": " + player.Get(currency));
		}
		Console.WriteLine("started: " + SaveHandler.Module.Get("Started", 0));
		Console.WriteLine("level " + (int)player.Level + ", xp " + (int)player.Xp + ", inventory level " + (int)player.InventoryLevel);
		return 0;
	}
}
