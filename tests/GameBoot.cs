using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using PelnoLor;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>
	/// The game as the start joins it: the example's scene, run by the frame loop until GameController has fired
	/// Initialized and moved on to Building. Started once per test run, in a fresh data folder; tests that use it are in [Collection("Engine")]
	/// and never reset the frame loop.
	/// </summary>
	internal static class GameBoot
	{
		private static GameController game;

		[ModuleInitializer]
		internal static void UseFreshDataFolder()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "hospital-game-tests-" + Guid.NewGuid().ToString("N")));
		}

		public static GameController Game
		{
			get
			{
				if (game == null)
				{
					game = Scene.Create();
					// The time request answers in real time.
					if (!Frames(f => { Thread.Sleep(2); return game.IsBuilding || game.IsRunning; }, 3000))
					{
						throw new InvalidOperationException("The start did not reach Building.");
					}
				}
				return game;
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
