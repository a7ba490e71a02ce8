using UnityEngine;

public static class CameraControlExtension
{
	/// <summary>
	/// The frustum of the camera of the control in its local space: the four corners of the near plane, then the four
	/// corners of the far plane (bottom left, bottom right, top right, top left).
	/// </summary>
	public static Mesh GenerateFrustumMesh(CameraControl control)
	{
		Camera camera = control.GetComponent<Camera>();
		float tan = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		Vector3[] vertices = new Vector3[8];

		for (int i = 0; i < 2; i++)
		{
			float depth = i == 0 ? camera.nearClipPlane : camera.farClipPlane;
			float height = tan * depth;
			float width = height * camera.aspect;

			vertices[i * 4 + 0] = new Vector3(-width, -height, depth);
			vertices[i * 4 + 1] = new Vector3(width, -height, depth);
			vertices[i * 4 + 2] = new Vector3(width, height, depth);
			vertices[i * 4 + 3] = new Vector3(-width, height, depth);
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		return mesh;
	}

	/// <summary>
	/// The distance from the hospital's front at which the frustum given by its corners shows the given world width,
	/// at most castStepMax.
	/// </summary>
	public static float CalculateDistanceToDisplayWorldWidth(CameraControl control, Vector3[] pointer, int castStepMax, float worldWidth)
	{
		float spread = 0f;

		foreach (Vector3 corner in pointer)
		{
			if (corner.z > 0f)
				spread = Mathf.Max(spread, Mathf.Abs(corner.x) / corner.z);
		}

		if (spread <= 0f)
			return castStepMax;

		return Mathf.Min(worldWidth * 0.5f / spread, castStepMax);
	}
}
