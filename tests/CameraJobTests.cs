using PelnoLor;
using PelnoLor.Hospital;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Camera navigation on the started game: once the hospital is built, the camera drives in from its start
	/// position and takes the player's input, which the mouse control that GameController installs turns into zoom and drag.
	/// </summary>
	[Collection("Engine")]
	public class CameraJobTests
	{
		[Fact]
		public void AfterTheStartTheCameraDrivesInAndTheMouseWheelZoomsIt()
		{
			Assert.True(GameBoot.Game.IsRunning);
			Transform camera = CameraControl.Instance.transform;
			// The intro drive (one second) ends in the camera's working rotation.
			GameBoot.Frames(f => false, 70);
			Assert.Equal(Quaternion.Euler(0, 180, 0), camera.rotation);
			int zooms = 0;
			CameraControl.CameraEvent zoomed = () => zooms++;
			CameraControl.Instance.OnZoom += zoomed;
			CameraControl.Instance.OnZoomedIn += zoomed;
			CameraControl.Instance.OnZoomedOut += zoomed;
			try
			{
				Input.SetAxis("Mouse ScrollWheel", 0.1f);
				GameBoot.Frames(f => false, 1);
				Assert.Equal(1, zooms);
			}
			finally
			{
				Input.Reset();
				CameraControl.Instance.OnZoom -= zoomed;
				CameraControl.Instance.OnZoomedIn -= zoomed;
				CameraControl.Instance.OnZoomedOut -= zoomed;
			}
		}

		[Fact]
		public void ZoomingFullyOutShowsTheFacade()
		{
			Assert.True(GameBoot.Game.IsRunning);
			Hospital hospital = HospitalController.Instance.Active;
			// A facade change starts the next due tutorial, whose overlay is UI prefab content (not here).
			PlayerPrefs.SetInt("TutorialsEnabled", 0);
			try
			{
				Input.SetAxis("Mouse ScrollWheel", -0.1f);

				Assert.True(GameBoot.Frames(f => hospital.IsFaccedeVisible, 300));
			}
			finally
			{
				// Zoomed back in, the facade goes again.
				Input.SetAxis("Mouse ScrollWheel", 0.1f);
				GameBoot.Frames(f => false, 1);
				Input.Reset();
				PlayerPrefs.SetInt("TutorialsEnabled", 1);
			}
		}
	}
}
