/*
 * Central input dispatcher. The active InputControl (MouseControl, TouchControl) reports presses,
 * releases, clicks, drags and zooms here in screen coordinates; listeners subscribe per pointer
 * button (0 = primary) or, with ClickType.Single, to the single clicks of any button. While the
 * input is disabled (EnableAll(false), e.g. while a dialog is open) nothing is passed on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerInputEvent
{
    /// <summary>
    /// Single keys listeners that hear the clicks of every button; PerformClick calls them after
    /// the listeners of the clicked button.
    /// </summary>
    public enum ClickType
    {
        Single
    }

    public delegate void PositionEvent(Vector3 position);
    public delegate void ZoomEvent(float factor);

    /// <summary>
    /// Created on the first read of Instance; nothing here resets it, so all callers share one
    /// dispatcher.
    /// </summary>
    private static PlayerInputEvent unique;

    /// <summary>
    /// Each value combines every listener of one button into a multicast delegate; a key whose last
    /// listener was removed stays with a null value, which Fire skips.
    /// </summary>
    private readonly Dictionary<int, PositionEvent> clickListeners = new Dictionary<int, PositionEvent>();
    private readonly Dictionary<int, PositionEvent> pressListeners = new Dictionary<int, PositionEvent>();
    private readonly Dictionary<int, PositionEvent> releaseListeners = new Dictionary<int, PositionEvent>();
    private readonly Dictionary<ClickType, PositionEvent> clickTypeListeners = new Dictionary<ClickType, PositionEvent>();

    /// <summary>
    /// While false, input is dropped, not queued, and registered listeners stay in place.
    /// </summary>
    private bool enabled = true;

    public event PositionEvent OnDragStart;
    public event PositionEvent OnDrag;
    public event PositionEvent OnDragEnd;
    public event ZoomEvent OnZoom;

    private PlayerInputEvent()
    {
    }

    public static PlayerInputEvent Instance
    {
        get
        {
            if (unique == null)
            {
                unique = new PlayerInputEvent();
            }
            return unique;
        }
    }

    /// <summary>
    /// Only sets the flag: a drag under way when input is disabled gets no OnDragEnd if it ends
    /// before input is enabled again.
    /// </summary>
    public void EnableAll(bool enable)
    {
        enabled = enable;
    }

    // Listeners

    public void AddClickListener(int button, PositionEvent listener)
    {
        AddListener(clickListeners, button, listener);
    }

    /// <summary>
    /// The enum is cast to its number (Left 0, Right 1, Middle 2), so this shares keys with the int
    /// overload.
    /// </summary>
    public void AddClickListener(PointerEventData.InputButton button, PositionEvent listener)
    {
        AddListener(clickListeners, (int)button, listener);
    }

    public void AddClickListener(ClickType type, PositionEvent listener)
    {
        AddListener(clickTypeListeners, type, listener);
    }

    public void RemoveClickListener(PointerEventData.InputButton button, PositionEvent listener)
    {
        RemoveListener(clickListeners, (int)button, listener);
    }

    public void AddPressListener(int button, PositionEvent listener)
    {
        AddListener(pressListeners, button, listener);
    }

    public void AddReleaseListener(int button, PositionEvent listener)
    {
        AddListener(releaseListeners, button, listener);
    }

    // Input from the InputControl

    public void PerformClick(int button, Vector2 position)
    {
        if (!enabled)
            return;

        Fire(clickListeners, button, position);
        Fire(clickTypeListeners, ClickType.Single, position);
    }

    public void PerformPress(int button, Vector2 position)
    {
        if (!enabled)
            return;

        Fire(pressListeners, button, position);
    }

    public void PerformRelease(int button, Vector2 position)
    {
        if (!enabled)
            return;

        Fire(releaseListeners, button, position);
    }

    public void StartDrag(Vector2 position)
    {
        if (enabled && OnDragStart != null)
            OnDragStart(position);
    }

    public void PerformDrag(Vector2 position)
    {
        if (enabled && OnDrag != null)
            OnDrag(position);
    }

    public void EndDrag(Vector2 position)
    {
        if (enabled && OnDragEnd != null)
            OnDragEnd(position);
    }

    public void PerformZoom(float factor)
    {
        if (enabled && OnZoom != null)
            OnZoom(factor);
    }

    /// <summary>
    /// TryGetValue leaves current null for a new key, and null plus a delegate is that delegate;
    /// adding the same delegate twice makes it run twice per event.
    /// </summary>
    private static void AddListener<TKey>(Dictionary<TKey, PositionEvent> listeners, TKey key, PositionEvent listener)
    {
        PositionEvent current;
        listeners.TryGetValue(key, out current);
        listeners[key] = current + listener;
    }

    /// <summary>
    /// Delegate subtraction takes out the last occurrence of the listener; removing one that was
    /// never added leaves the entry unchanged.
    /// </summary>
    private static void RemoveListener<TKey>(Dictionary<TKey, PositionEvent> listeners, TKey key, PositionEvent listener)
    {
        PositionEvent current;
        if (listeners.TryGetValue(key, out current))
        {
            listeners[key] = current - listener;
        }
    }

    /// <summary>
    /// Listeners run in the order they were added; one that throws stops the rest, and in
    /// PerformClick also the Single listeners.
    /// </summary>
    private static void Fire<TKey>(Dictionary<TKey, PositionEvent> listeners, TKey key, Vector2 position)
    {
        PositionEvent listener;
        if (listeners.TryGetValue(key, out listener) && listener != null)
        {
            listener(position);
        }
    }
}
