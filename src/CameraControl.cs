/*
 * Drives a single scene camera toward one shared destination vector on every game or tutorial
 * tick, after CalculateZoomPositions has measured the zoom depths and EnableCamera has hooked up
 * input. The nested static helpers all work on that destination through Instance. ZoomControl
 * moves its z between the measured zoomed-in and zoomed-out depths, DragControl shifts x and y
 * from pointer positions, and FocusControl aims it at a point and remembers where it was before.
 * ClampControl bounds x and y by level size, zoom and aspect ratio. Tick then derives ZoomFactor
 * from the camera's depth and maps it onto the field of view.
 */
using System;
using PelnoLor;
using PelnoLor.Hospital;
using UnityEngine;

public class CameraControl : MonoBehaviour
{
	#region Delegates

	public delegate void CameraEvent();
	public CameraEvent OnInteraction;
	public CameraEvent OnZoomedIn;
	public CameraEvent OnZoomedOut;
	public CameraEvent OnGainedFocus;
	public CameraEvent OnLostFocus;
	public CameraEvent OnDrag;
	public CameraEvent OnZoom;

	#endregion

	#region Constants

	/// <summary>
	/// Pose the camera starts the intro from; the intro eases from here to the destination.
	/// </summary>
	private static readonly Vector3 initialPosition = new Vector3(0, 28, 54);
	private static readonly Quaternion initialRotation = Quaternion.Euler(10, 180, 0);

	private static readonly Quaternion requiredRotation = Quaternion.Euler(0, 180, 0);

	private Vector3 destination;
	/// <summary>
	/// Normalized zoom the camera settles at after the intro.
	/// </summary>
	private const float zoomDestination = 0.19f;

	private const float driveDuration = 1f;
	private float driveTimer;

	private float CurrentOuterMaximum;
	private float CurrentInnerMaximum;

	private bool enabledCamera;

	private bool interpolatedRotation = false;
	private bool isPositioned = false;
	private bool isUserInputEnbled = true;

	#endregion

	private float zoomToTimer;
	private const float zoomToDuration = 0.25f;

	public static CameraControl Instance { get; private set; }

	/// <summary>
	/// A second instance removes only this component and keeps the first as Instance.
	/// </summary>
	private void Awake()
	{
		if (Instance == null)
			Instance = this;
		else if (Instance != this)
			Destroy(this);

		if (transform.root == null)
			DontDestroyOnLoad(gameObject);
	
		// On desktop builds outside the editor, the window is resized to a 3:4 portrait shape 100
		// pixels shorter than the monitor: a 1080-pixel-high monitor gives 735 by 980.
		if (!Application.isMobilePlatform && !Application.isEditor)
		{
			var max = Screen.currentResolution.height;
			var height = max - 100f;
			var width = height * 3 / 4f;
			
			Screen.SetResolution(Mathf.RoundToInt(width), Mathf.RoundToInt(height), false);
		}
	}

	public float AspectRatio { get; private set; }
	public float ZoomFactor { get; private set; }

	public bool EnterFocusMode(float x, float y)
	{
		return FocusControl.Enter(x, y);
	}

	public void LeaveFocusMode(bool resetToPosition = false)
	{
		FocusControl.Leave(resetToPosition);
	}

	private void Start()
	{
		CalculateSpeedMultipliers();

		GameController.Tick += Tick;
		GameController.TutorialTick += Tick;
	}

	private void OnDestroy()
	{
		GameController.Tick -= Tick;
		GameController.TutorialTick -= Tick;

		// Input handlers were only added if EnableCamera ran, so there is nothing to remove
		// otherwise.
		if (!enabledCamera || PlayerInputEvent.Instance == null)
			return;

		PlayerInputEvent.Instance.OnZoom -= ZoomControl.Perform;
		PlayerInputEvent.Instance.OnDrag -= DragControl.Drag;
		PlayerInputEvent.Instance.OnDragStart -= DragControl.Enable;
		PlayerInputEvent.Instance.OnDragEnd -= DragControl.Disable;
	}

	public void EnableCamera()
	{
		// Guards against subscribing the handlers twice.
		if (enabledCamera)
			return;

		#region Input Subscribtion
		PlayerInputEvent.Instance.OnZoom += ZoomControl.Perform;
		PlayerInputEvent.Instance.OnDrag += DragControl.Drag;
		PlayerInputEvent.Instance.OnDragStart += DragControl.Enable;
		PlayerInputEvent.Instance.OnDragEnd += DragControl.Disable;

		// Zoom, focus and zoomed-in events are forwarded to OnInteraction; reaching the zoomed-out
		// limit is not.
		OnZoom += Interaction;
		OnGainedFocus += Interaction;
		OnLostFocus += Interaction;
		OnZoomedIn += Interaction;

		// Any zoom or drag, including a programmatic ZoomTo, leaves focus mode.
		OnZoom += delegate { LeaveFocusMode(); };
		OnDrag += delegate { LeaveFocusMode(); };

		#endregion	
		// Starts vertically centred at the zoomed-out depth; CurrentOuterMaximum is 0 until
		// CalculateZoomPositions has run.
		destination = new Vector3(0f, ClampControl.CenterY, CurrentOuterMaximum);
		enabledCamera = true;
		driveTimer = 0f;

		// Because the handlers are already attached, this fires OnZoom, and with it OnInteraction
		// and LeaveFocusMode. It sets the target depth without starting a timed zoom-to.
		ZoomControl.ZoomTo(zoomDestination, false);
		zoomToTimer = 0f;
		// The intro ramps ZoomFactor up from 0 to zoomDestination.
		ZoomFactor = 0f;
	}

	private void Interaction()
	{
		if (OnInteraction != null) OnInteraction();
	}

	public void SetUserInputEnabled(bool enabled)
	{
		isUserInputEnbled = enabled;
	}

	public void CenterHorizontal()
	{
		destination.x = 0;
	}

	/// <summary>
	/// Starts a timed zoom-to from the current destination, restarting its 0.25-second timer.
	/// </summary>
	public void ZoomTo(float normalized)
	{
		ZoomControl.ZoomTo(normalized);
		zoomToTimer = 0;
	}

	private void Tick(float deltaTime)
	{
		// Nothing moves until both CalculateZoomPositions and EnableCamera have run.
		if (!isPositioned || !enabledCamera)
			return;

		#region Clamping
		// While focus is being gained or lost, clamping is skipped so that focus targets outside
		// the pan limits are kept. ClampX adds 1 to the tolerance, so at ZoomFactor 0.5 the x
		// bound is 1.2 times the horizontal limit.
		if (!FocusControl.IsFocusing)
		{
			destination.x = ClampControl.ClampX(destination.x, 0.4f * ZoomFactor);
			destination.y = ClampControl.ClampY(destination.y);
		}
		#endregion

		#region Intro
		if (!interpolatedRotation)
		{
			driveTimer += deltaTime;

			// For one second, rotation, position and ZoomFactor follow a back ease-in-out curve
			// from the intro pose to the destination. Once the timer passes the duration, they
			// snap to the exact end values.
			var alpha = Easings.EaseInOut(driveTimer / driveDuration, EasingTypes.Back, 1.70158f, 0.3f);
			transform.rotation = Quaternion.Lerp(initialRotation, requiredRotation, alpha);
			transform.position = Vector3.Lerp(initialPosition, destination, alpha);
			ZoomFactor = Mathf.Lerp(0, zoomDestination, alpha);

			if (driveTimer >= driveDuration)
			{
				interpolatedRotation = true;

				transform.rotation = requiredRotation;
				transform.position = destination;
				ZoomFactor = zoomDestination;
			}
		}
		#endregion
		else
		{
			var current = transform.position;

			// A timed zoom-to moves linearly from the Source captured by ZoomTo to the
			// destination. Otherwise the camera closes 40% of the remaining gap per tick while
			// dragging and 5% when idle.
			if (ZoomControl.ZoomesTo)
			{
				zoomToTimer += deltaTime;

				current = Vector3.Lerp(
					ZoomControl.Source,
					destination,
					zoomToTimer / zoomToDuration);

				if (zoomToTimer >= zoomToDuration)
					ZoomControl.ZoomesTo = false;
			}
			else if (DragControl.IsDragged)
				current = Vector3.LerpUnclamped(current, destination, 0.4f);
			else
				current = Vector3.LerpUnclamped(current, destination, 0.05f);

			transform.position = current;

			// ZoomFactor is the share of the way from the outer to the inner depth, rounded to two
			// decimals. With an outer depth of 100, an inner depth of 60 and z at 80, it is 20/40
			// = 0.5. While focused, the inner depth is the focus depth.
			var ratio = Mathf.Abs(CurrentOuterMaximum - CurrentInnerMaximum);
			var interpolate = Mathf.Abs(CurrentOuterMaximum - transform.position.z);
			ZoomFactor = (float) Math.Round(Mathf.Clamp01(interpolate / ratio), 2);
		}

		#region Finalize
		// Within 0.05 units (0.0025 squared), the camera snaps to the destination and ends the
		// losing-focus state, which turns clamping back on.
		if ((destination - transform.position).sqrMagnitude <= 0.0025f)
		{
			transform.position = destination;
			FocusControl.FinishLosingFocus();
		}

		// Field of view goes from 85 at ZoomFactor 0 down to 62 at 1; 0.5 gives 73.5.
		Camera.main.fieldOfView =  CameraConstants.FocalZoomedOut + (CameraConstants.FocalZoomedIn - CameraConstants.FocalZoomedOut) * ZoomFactor;
		#endregion
	}

	/// <summary>
	/// Runs only once. For each field of view, it regenerates the frustum mesh and asks the helper
	/// for the camera distance that shows a given world width: 40% of the level for zoomed in,
	/// 46.8% for focus, and 125% for zoomed out. It leaves the field of view at the zoomed-out
	/// value.
	/// </summary>
	public void CalculateZoomPositions()
	{
		if (isPositioned)
			return;

		Camera camera = GetComponent<Camera>();
		Vector3[] pointer;

		#region Calculation of minmax view field
		//ZOOMED IN position
		camera.fieldOfView = CameraConstants.FocalZoomedIn;
		pointer = CameraControlExtension.GenerateFrustumMesh(this).vertices;

		ZoomControl.zoomedIn = CameraControlExtension.CalculateDistanceToDisplayWorldWidth(
			this,
			pointer,
			CameraConstants.CastStepMax,
			HospitalLevel.Width * 0.4f);

		// A zoomed-out edge of 0 makes the horizontal bound 0 at ZoomFactor 0, so ClampX then pins
		// x to the centre.
		ClampControl.zoomedInHorizontalEdge = HospitalLevel.Width * 0.468f;
		ClampControl.zoomedOutHorizontalEdge = 0f;

		FocusControl.focused = CameraControlExtension.CalculateDistanceToDisplayWorldWidth(
			this,
			pointer,
			CameraConstants.CastStepMax,
			ClampControl.zoomedInHorizontalEdge);

		//ZOOMED OUT position
		camera.fieldOfView = CameraConstants.FocalZoomedOut;
		pointer = CameraControlExtension.GenerateFrustumMesh(this).vertices;

		ZoomControl.zoomedOut = CameraControlExtension.CalculateDistanceToDisplayWorldWidth(
			this,
			pointer,
			CameraConstants.CastStepMax,
			HospitalLevel.Width * 1.25f);

		CurrentInnerMaximum = ZoomControl.zoomedIn;
		CurrentOuterMaximum = ZoomControl.zoomedOut;
		#endregion

		transform.position = initialPosition;
		transform.rotation = initialRotation;

		isPositioned = true;
	}

	private void CalculateSpeedMultipliers()
	{
		// Scales drag speed by the screen size relative to a 342 by 456 reference. On 1080 by
		// 1920, the aspect ratio is 0.5625, Speed.x is about 0.178 and Speed.y is 0.2375.
		AspectRatio = (float)Screen.width / Screen.height;

		var x = CameraConstants.CreationWidth / Screen.width * AspectRatio;
		var y = CameraConstants.CreationHeight / Screen.height;

		DragControl.Speed = new Vector2(x, y);
	}

	public void SaveCurrentPosition()
	{
		FocusControl.SetPosition();
	}

	public void ResetPosition()
	{
		FocusControl.ResetPosition();
	}

	#region Control Namespaces

	internal static class ZoomControl
	{
		internal static float zoomedIn;
		internal static float zoomedOut;

		internal static bool ZoomesTo { get; set; }
		internal static Vector3 Source { get; set; }

		/// <summary>
		/// Scales input by -0.6, so positive input lowers z. Starting at z 50, a factor of 10 gives
		/// 44. Results past zoomedOut or below zoomedIn snap to that limit and fire the matching
		/// limit event instead of OnZoom.
		/// </summary>
		internal static void ForcePerform(float factor)
		{
			factor *= -CameraConstants.ZoomForce;

			if (Instance.destination.z + factor >= zoomedOut)
			{
				Instance.destination.z = zoomedOut;

				if (Instance.OnZoomedOut != null) Instance.OnZoomedOut();
			}
			else if (Instance.destination.z + factor <= zoomedIn)
			{
				Instance.destination.z = zoomedIn;

				if (Instance.OnZoomedIn != null) Instance.OnZoomedIn();
			}
			else
			{
				Instance.destination.z += factor; 
				if (Instance.OnZoom != null) Instance.OnZoom();
			}
		}

		public static void Perform(float factor)
		{
			// User zoom is ignored while input is disabled; ForcePerform skips this check.
			if(!Instance.isUserInputEnbled)
				return;

			ForcePerform(factor);
		}

		/// <summary>
		/// Input is clamped to 0..1, where 0 means zoomedOut and 1 means zoomedIn. With enabled set
		/// to false, only the target depth is set, with no timed transition.
		/// </summary>
		public static void ZoomTo(float normalized, bool enabled = true)
		{
			normalized = Mathf.Clamp01(normalized);

			if (enabled)
			{
				ZoomesTo = true;
				Source = Instance.destination;
			}

			if (normalized == 0.0f)
			{
				Instance.destination.z = zoomedOut;

				if (Instance.OnZoomedOut != null) Instance.OnZoomedOut();
			}
			else if (normalized == 1.0f)
			{
				Instance.destination.z = zoomedIn;

				if (Instance.OnZoomedIn != null) Instance.OnZoomedIn();
			}
			else
			{
				Instance.destination.z = Mathf.Lerp(zoomedOut, zoomedIn, normalized);

				if (Instance.OnZoom != null) Instance.OnZoom();
			}
		}
	}

	internal static class DragControl
	{
		private static Vector3 oldMousePosition;
		private static Vector3 startMousePosition;

		/// <summary>
		/// True means the destination follows the pointer's movement; false means edge panning by
		/// pointer position.
		/// </summary>
		private static bool isDefaultDrag = true;

		public static bool IsDragged { get; private set; }
		public static Vector2 Speed { get; set; }

		public static void Enable(Vector3 pos)
		{
			if (!Instance.isUserInputEnbled)
				return;

			// Ignores a new drag start while one is already running.
			if (IsDragged)
				return;

			oldMousePosition = pos;
			startMousePosition = pos;

			IsDragged = true;
		}

		public static void Disable(Vector3 pos)
		{
			if (!IsDragged)
				return;

			// Re-clamps with zero tolerance, pulling back any extra pan that the drag's tolerance
			// allowed.
			Instance.destination.x = ClampControl.ClampX(Instance.destination.x, 0f);
			Instance.destination.y = ClampControl.ClampY(Instance.destination.y);

			oldMousePosition = pos;
			startMousePosition = pos;
			IsDragged = false;
		}

		public static void SwitchDragMode()
		{
			if (Instance.isUserInputEnbled)
				isDefaultDrag = !isDefaultDrag;
		}

		public static void Drag(Vector3 pos)
		{
			if (!IsDragged)
				return;

			if (isDefaultDrag)
			{
				DragDefault(pos);
			}
			else
			{
				DragPatient(pos);
			}
		}

		#region Dragging Modes
		private static void DragDefault(Vector3 pos)
		{
			// Uses the pointer movement since the last call. The x part is negated and the y part
			// is not, and x may overshoot by up to 0.75 times ZoomFactor.
			var displacement = oldMousePosition - pos;

			displacement.x *= Speed.x * 0.125f * Instance.AspectRatio;
			displacement.y *= Speed.y * 0.075f;
			displacement.z = 0f;

			displacement.x *= -1f;

			Instance.destination.x = ClampControl.ClampX(
				Instance.destination.x + displacement.x,
				0.75f * Instance.ZoomFactor);
			Instance.destination.y = ClampControl.ClampY(Instance.destination.y + displacement.y);

			if (Instance.OnDrag != null) Instance.OnDrag();

			oldMousePosition = pos;
		}

		private static void DragPatient(Vector3 pos)
		{
			// Speed is scaled by 1 when fully zoomed in and by 0.6 when zoomed out. The pan amount
			// depends only on how deep the pointer sits in an edge zone.
			var easeFactor = Mathf.Lerp(CameraConstants.SpeedZoomedIn, CameraConstants.SpeedZoomedOut, 1 - Instance.ZoomFactor);
			var displacement = startMousePosition - pos;
			displacement.x = easeFactor * Speed.x * GetHorizontalSpeed(pos.x) * 1.25f;
			displacement.y = easeFactor * Speed.y * GetVerticalSpeed(pos.y) * 1f;
			displacement.z = 0f;

			displacement.y *= -1f;

			Instance.destination.x = ClampControl.ClampX(Instance.destination.x + displacement.x, 0f);
			Instance.destination.y = ClampControl.ClampY(Instance.destination.y + displacement.y);

			if (Instance.OnDrag != null) Instance.OnDrag();

			oldMousePosition = pos;
		}

		private static float GetHorizontalSpeed(float x)
		{
			// The left zone gives 1 at the screen edge, falling to 0 at the zone's inner end. The
			// right zone gives 0 to -1 toward the edge, and the middle gives 0. On a
			// 1080-pixel-wide screen, x 135 gives 0.5 and x 945 gives -0.5.
			if (0f <= x && x <= CameraConstants.SpeedEdgeLeft)
				return 1f - x / CameraConstants.SpeedEdgeLeft;
			if (CameraConstants.SpeedEdgeRight <= x && x <= Screen.width)
				return -1 * (x - CameraConstants.SpeedEdgeRight) / (Screen.width - CameraConstants.SpeedEdgeRight);

			return 0f;
		}

		private static float GetVerticalSpeed(float y)
		{
			// Same zone rule as horizontal, using the upper and bottom quarters of the screen
			// height.
			if (0f <= y && y <= CameraConstants.SpeedEdgeUpper)
				return 1f - (y / CameraConstants.SpeedEdgeUpper);
			if (CameraConstants.SpeedEdgeBottom <= y && y <= Screen.height)
				return -1 * (y - CameraConstants.SpeedEdgeBottom) / (Screen.height - CameraConstants.SpeedEdgeBottom);

			return 0f;
		}
		#endregion
	}
		
	internal static class FocusControl
	{
		private static bool isGainingFocus;
		private static bool isLosingFocus;

		public static float focused;

		//previously focused position info
		private static Vector3 positionBeforeFocus;

		public static bool IsFocused { get; private set; }
		public static bool IsFocusing { get { return isLosingFocus || isGainingFocus; }}

		/// <summary>
		/// Saves the return position only when not already focused, so chained focuses keep the
		/// first position. Refocusing first fires OnLostFocus. The inner depth becomes the focus
		/// depth so that ZoomFactor reaches 1 there. Always returns true.
		/// </summary>
		public static bool Enter(float x, float y)
		{		
			if (IsFocused && Instance.OnLostFocus != null) Instance.OnLostFocus();

			if (!IsFocused)
				SetPosition();

			x = (float) Math.Round(x, 3);
			y = (float)Math.Round(ClampControl.ClampY(y), 3);

			Instance.destination.x = x;
			Instance.destination.y = y;
			Instance.destination.z = focused;

			Instance.CurrentOuterMaximum = ZoomControl.zoomedOut;
			Instance.CurrentInnerMaximum = focused;
			
			if(!isGainingFocus)
			{
				isGainingFocus = true;
				isLosingFocus = false;
			}

			if (Instance.OnGainedFocus != null) Instance.OnGainedFocus();

			IsFocused = true;

			return true;
		}

		public static void Leave(bool resetToOldPosition = false)
		{
			// Ignored when not focused or already leaving. The losing state lasts until Tick
			// reaches the destination, and clamping stays off during it.
			if (!IsFocused || isLosingFocus) return;

			Instance.CurrentOuterMaximum = ZoomControl.zoomedOut;
			Instance.CurrentInnerMaximum = ZoomControl.zoomedIn;

			if (Instance.OnLostFocus != null) Instance.OnLostFocus();

			IsFocused = false;

			isGainingFocus = false;
			isLosingFocus = true;

			if (resetToOldPosition)
				ResetPosition();
		}

		public static void SetPosition()
		{
			positionBeforeFocus = Instance.destination;
		}

		internal static void FinishLosingFocus()
		{
			isLosingFocus = false;
		}

		public static void ResetPosition()
		{
			Instance.destination = positionBeforeFocus;
		}
	}

	internal static class ClampControl
	{
		public static float zoomedOutHorizontalEdge;
		public static float zoomedInHorizontalEdge;

		/// <summary>
		/// Interpolates the x bound from the zoomed-out edge to the zoomed-in edge by ZoomFactor.
		/// </summary>
		private static float horizontal { get { return zoomedOutHorizontalEdge + (zoomedInHorizontalEdge - zoomedOutHorizontalEdge) * Instance.ZoomFactor; } }

		public static float CenterY
		{
			get
			{
				var fom = bottomClamp;
				var to = upperClamp;

				return fom + (to - fom)/2f;
			}
		}

		/// <summary>
		/// Never below bottomClamp, so the ClampY range is never inverted.
		/// </summary>
		private static float upperClamp { get { return Mathf.Max(HospitalController.Instance.Active.Height + HospitalLevel.Height * (Instance.ZoomFactor * 0.5f + 0.5f) * 2.5f, bottomClamp); } }
		private static float bottomClamp { get { return HospitalLevel.Height + additionalVerticalOffset * (1f - Instance.ZoomFactor);} }
		/// <summary>
		/// The full level height at a 16:9 portrait aspect, shrinking to zero at 3:4 or wider. An
		/// aspect of 0.65625 gives (0.09375/0.1875) = 0.5 level heights.
		/// </summary>
		private static float additionalVerticalOffset { get { return ( 1f - Mathf.Clamp01((Instance.AspectRatio - CameraConstants.Ratio_16_9) / CameraConstants.MaximumRatioDifference)) * HospitalLevel.Height; } }

		public static float ClampX(float x, float tolerance)
		{
			// Out-of-range tolerance only logs a warning. With a bound of 10 and tolerance 0.5, x
			// is clamped to ±15.
			if (!(0f <= tolerance && tolerance <= 1f)) Debug.LogWarning("Tolerance' expected value is between 0 and 1!");

			tolerance++;
			return Mathf.Clamp(x, -horizontal * tolerance, horizontal * tolerance);
		}

		public static float ClampY(float y)
		{
			return Mathf.Clamp(y, bottomClamp, upperClamp);
		}
	}
	#endregion
}
