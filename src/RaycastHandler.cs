/*
 * Routes pointer input to a fixed set of world raycasters. Awake creates the room, cabinet and NPC
 * raycasters, subscribes to PlayerInputEvent's drag, click, press and release events, and
 * registers the three raycasters. Drag start, click, press and release do nothing while the
 * pointer is over UI; otherwise they forward to each interactable raycaster that implements the
 * matching interface. Drag targets are remembered at drag start, so later drag moves and the drag
 * end reach them without checking UI or Interactable again. Tick drives only the room raycaster.
 */
using PelnoLor;
using PelnoLor.Core;
using PelnoLor.Events;
using PelnoLor.Hospital;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;

public class RaycastHandler : MonoBehaviour
{
	/// <summary>
	/// Raycasters that got OnDragStart and implement IDrag, each added once, emptied when the drag
	/// ends.
	/// </summary>
	private readonly List<IDrag> dragged = new List<IDrag>();

	private readonly List<IRaycaster> raycasters = new List<IRaycaster>();

	private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();

	private RoomRaycaster roomRaycaster;

	public IEnumerable<IRaycaster> Raycasters
	{
		get { return raycasters; }
	}

	private void Awake()
	{
		this.roomRaycaster = new RoomRaycaster { Interactable = true };

		CabinetRaycaster cabinet = new CabinetRaycaster { Interactable = true };

		NonPlayerCharacter.NPCRaycaster npc = new NonPlayerCharacter.NPCRaycaster { Interactable = true };
		PlayerInputEvent.Instance.OnDragStart += this.OnDragStart;
		PlayerInputEvent.Instance.OnDrag += this.OnDrag;
		PlayerInputEvent.Instance.OnDragEnd += this.OnDragEnd;

		PlayerInputEvent.Instance.AddClickListener(0, this.OnClick);
		PlayerInputEvent.Instance.AddPressListener(0, this.OnPress);
		PlayerInputEvent.Instance.AddReleaseListener(0, this.OnRelease);

		this.raycasters.Add(npc);
		this.raycasters.Add(this.roomRaycaster);
		this.raycasters.Add(cabinet);
	}

	private bool HasHitUserInterface()
	{
		return EventSystem.current.IsPointerOverAnUserInterfaceInstance();
	}

	/// <summary>
	/// Has to be called from outside, because this component defines no Update of its own.
	/// </summary>
	public void Tick(float deltaTime)
	{
		this.roomRaycaster.OnTick(deltaTime);
	}

	/// <summary>
	/// Sets Interactable both on Raycaster&lt;T&gt; subclasses and on raycasters that themselves
	/// implement T, so one type argument covers either kind.
	/// </summary>
	public void SetEnabled<T>(bool enabled) where T : IInputEvent
	{
		foreach (var r in this.raycasters.OfType<Raycaster<T>>())
		{
			r.Interactable = enabled;
		}

		foreach (T raycaster in this.raycasters.OfType<T>())
		{
			raycaster.Interactable = enabled;
		}
	}

	public T Get<T>() where T : IRaycaster
	{
		return this.raycasters.OfType<T>().FirstOrDefault();
	}

	private void OnDragStart(Vector3 pos)
	{
		if (this.HasHitUserInterface())
		{
			return;
		}
		foreach (IDragStart dragStart in this.Raycasters.Where(r => r.Interactable).OfType<IDragStart>())
		{
			dragStart.OnDragStart(pos);
			if (dragStart is IDrag && !dragged.Contains((IDrag)dragStart))
				dragged.Add((IDrag)dragStart);
		}
	}

	private void OnDrag(Vector3 pos)
	{
		foreach (IDrag drag in dragged)
		{
			drag.OnDrag(pos);
		}
	}

	private void OnDragEnd(Vector3 pos)
	{
		foreach (IDragEnd drag in this.dragged)
		{
			drag.OnDragEnd(pos);
		}
		// Cleared after notifying, so the next drag starts with no leftover targets.
		this.dragged.Clear();
	}

	private void OnClick(Vector3 pos)
	{
		if (this.HasHitUserInterface())
		{
			return;
		}
		foreach (IClick clickable in this.Raycasters.Where(r => r.Interactable).OfType<IClick>())
		{
			clickable.OnClick(pos);
		}
	}

	private void OnPress(Vector3 pos)
	{
		if (this.HasHitUserInterface())
		{
			return;
		}
		foreach (IPress pressable in this.Raycasters.Where(r => r.Interactable).OfType<IPress>())
		{
			pressable.OnPress(pos);
		}
	}

	private void OnRelease(Vector3 pos)
	{
		if (this.HasHitUserInterface())
		{
			return;
		}
		foreach (IRelease releasable in this.Raycasters.Where(r => r.Interactable).OfType<IRelease>())
		{
			releasable.OnRelease(pos);
		}
	}
}
