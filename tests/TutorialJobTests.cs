using System.Linq;
using PelnoLor;
using PelnoLor.Processes;
using Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The tutorials on the booted game. The steps' own actions address the hospital and the guide overlay
	/// (engine content that is not here), so the steps are driven with the interactions the Listener hands them.
	/// </summary>
	[Collection("Engine")]
	public class TutorialJobTests
	{
		[Fact]
		public void TheMainTutorialLoadsFromItsFileStepsOnItsEventsAndIsStoredAsPlayedAtItsEnd()
		{
			_ = GameBoot.Game;
			Controller tutorial = Controller.Instance;
			// TutorialRequests.OnLoaded loaded it from Config/Tutorial/MainTutorial.json during the start.
			Assert.Equal("MainTutorial", tutorial.Config.Name);
			Step[] steps = tutorial.Config.Steps;

			// The Listener names a process event "<NPC name>.<process type>"; the first patient's treatment
			// announces its collectable activity with CanCollectActivity.
			Step wait = steps.Single(s => s.Name == "WaitForTreatment");
			Assert.True(wait.CanBeFinished(nameof(Interactions.CanCollectActivity), "FirstPatient." + nameof(Treatment), 1));

			// A tab step turns its text pages on clicks.
			Step first = steps[0];
			first.PerformAction(nameof(Interactions.Click), string.Empty, 1);
			Assert.Equal(1, first.TabIndex);

			// The last step done ends the tutorial, which stores it as played.
			tutorial.InitializeEventListening(); // as the game does when a tutorial starts
			tutorial.SetToEnd();
			Step last = steps.Last();
			last.PerformAction(last.Requirements[0].Interaction.ToString(), last.Requirements[0].Trigger, 1);

			Assert.False(tutorial.IsActive);
			Assert.True(tutorial.HasPlayed(Tutorials.Main));
			Assert.Contains("MainTutorial", SaveHandler.Module.Get<string>("PlayedTutorials").Split('|'));
		}

		[Fact]
		public void AfterTheStartATapReachesTheClickListenersAsTheTutorialListenerListensAndAHeldPressDoesNot()
		{
			Assert.True(GameBoot.Game.IsRunning);
			int taps = 0;
			PlayerInputEvent.PositionEvent tap = p => taps++;
			PlayerInputEvent.Instance.AddClickListener(PointerEventData.InputButton.Left, tap);
			try
			{
				Input.PressMouseButton(0);
				GameBoot.Frames(f => false, 2);
				Input.ReleaseMouseButton(0);
				GameBoot.Frames(f => false, 2);
				Assert.Equal(1, taps);

				// A press held longer than the click threshold is no tap.
				Input.PressMouseButton(0);
				GameBoot.Frames(f => false, 60);
				Input.ReleaseMouseButton(0);
				GameBoot.Frames(f => false, 2);
				Assert.Equal(1, taps);
			}
			finally
			{
				PlayerInputEvent.Instance.RemoveClickListener(PointerEventData.InputButton.Left, tap);
				Input.Reset();
			}
		}
	}
}
