namespace PelnoLor.Core
{
	using PelnoLor.Events;


	using UnityEngine;
	using UnityEngine.EventSystems;

	/// <summary>
	/// Base class for raycasters which hit input event targets of the given type.
	/// </summary>
	public abstract class Raycaster<T> : IRaycaster, IInputEvent where T : IInputEvent
	{
		public float Depth
		{
			get { return Camera.main.farClipPlane; }
		}

		public bool Interactable
		{
			get;
			set;
		}

		public abstract T[] RaycastAll(Vector3 screenPosition);

		protected bool HitUserInterface()
		{
			if (EventSystem.current.IsPointerOverGameObject())
			{
			}

			return false;
		}

		public override string ToString()
		{
			return GetType().Name;
		}
	}
}
