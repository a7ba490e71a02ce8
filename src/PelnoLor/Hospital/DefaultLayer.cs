namespace PelnoLor.Hospital {
	/// <summary>
	/// Layers of the scene; the room raycaster hits the clickable layer (mask 512).
	/// </summary>
	public enum DefaultLayer {
		Default = 0,
		Clickable = 9
	}
}
