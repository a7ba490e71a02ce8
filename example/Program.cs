// The start: plays Unity's part for the game scene — runs the engine stand-in's frame loop, then quits as a player does.
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 600;

		Debug.Log("Running " + frames + " frames; data folder: " + Application.persistentDataPath);
		FrameLoop.Run(frames);
		Application.Quit();
		FrameLoop.Step();
		Debug.Log("Ended after " + Time.frameCount + " frames, " + Time.time.ToString("0.00") + " s of game time.");
		return 0;
	}
}
