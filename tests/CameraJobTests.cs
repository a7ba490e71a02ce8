using System.Collections.Generic;
using PelnoLor;
using PelnoLor.Hospital;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// J31, camera navigation, as far as it runs here: the mouse control that GameController installs turns scroll and
	/// drag into PlayerInputEvent's zoom and drag, and the camera is placed from the lobby's width. CameraControl's zoom and
	/// clamp (EnableCamera, Tick, the drag handlers) read HospitalController.Active, which only the Hospital prefab gives.
	/// </summary>
	[Collection("Engine")]
	public class CameraJobTests
	{
		[Fact]
		public void J31_MouseScrollAndDragBecomeZoomAndDragEventsAndTheCameraIsPlacedFromTheLobbyWidth()
		{
			Assert.NotNull(GameBoot.Game);
			InputControl mouse = InputControl.Current; // GameController's; the frame loop runs its Check only while Running
			Assert.IsType<MouseControl>(mouse);
			var seen = new List<string>();
			PlayerInputEvent.ZoomEvent zoom = f => seen.Add("zoom " + f.ToString(System.Globalization.CultureInfo.InvariantCulture));
			PlayerInputEvent.PositionEvent start = p => seen.Add("start " + p.x);
			PlayerInputEvent.PositionEvent drag = p => seen.Add("drag " + p.x + "," + p.y);
			PlayerInputEvent.PositionEvent end = p => seen.Add("end " + p.x);
			PlayerInputEvent.Instance.OnZoom += zoom;
			PlayerInputEvent.Instance.OnDragStart += start;
			PlayerInputEvent.Instance.OnDrag += drag;
			PlayerInputEvent.Instance.OnDragEnd += end;
			Transform camera = CameraControl.Instance.transform;
			Vector3 position = camera.position;
			Quaternion rotation = camera.rotation;
			PlayerInputEvent.Instance.EnableAll(true); // the start disables input until its first dialog closes
			try
			{
				Input.SetAxis("Mouse ScrollWheel", 0.1f);
				mouse.Check(0.1f);
				Input.SetAxis("Mouse ScrollWheel", -0.1f);
				mouse.Check(0.1f);
				Input.SetAxis("Mouse ScrollWheel", 0f);

				Input.PressMouseButton(0);
				foreach (Vector3 at in new[] { new Vector3(100, 100), new Vector3(130, 100), new Vector3(160, 120) })
				{
					Input.SetMousePosition(at);
					FrameLoop.Step(0.1f);
					mouse.Check(0.1f);
				}
				Input.ReleaseMouseButton(0);
				FrameLoop.Step(0.1f);
				mouse.Check(0.1f);
				Assert.Equal(new[] { "zoom 0.65", "zoom -0.65", "start 130", "drag 160,120", "end 160" }, seen);

				// SceneInitialisationController's call once the hospital stands; Hospital.Awake sets the width from the lobby mesh.
				HospitalLevel.Width = 12f;
				CameraControl.Instance.CalculateZoomPositions();
				Assert.Equal(new Vector3(0, 28, 54), camera.position);
				Assert.Equal(CameraConstants.FocalZoomedOut, CameraControl.Instance.GetComponent<Camera>().fieldOfView);
			}
			finally
			{
				PlayerInputEvent.Instance.OnZoom -= zoom;
				PlayerInputEvent.Instance.OnDragStart -= start;
				PlayerInputEvent.Instance.OnDrag -= drag;
				PlayerInputEvent.Instance.OnDragEnd -= end;
				Input.Reset();
				PlayerInputEvent.Instance.EnableAll(false);
				HospitalLevel.Width = 0f;
				camera.position = position;
				camera.rotation = rotation;
			}
		}
	}
}
