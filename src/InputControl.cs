/*
 * Base for per-frame input polling. The most recently constructed instance becomes Current, and
 * the constructor sets the defaults. Check runs the subclass's PerformCheck only while Enabled is
 * true, and Enabled starts out false.
 */
using UnityEngine;
using UnityEngine.EventSystems;
    public abstract class InputControl {

    public static InputControl Current { get; protected set; }

    public bool Enabled { get; set; }
    public float ZoomSensitivity { get; set; }
    public float ClickThreshold { get; set; }
    public float DragThreshold { get; set; }

    public InputControl()
    {
        Current = this;
        ZoomSensitivity = 0.01f;
        DragThreshold = 1f;
        ClickThreshold = 0.25f;
    }

    public void SetThreshold(float threshold)
    {
        this.ClickThreshold = threshold;
    }

    public void Check(float deltaTime)
    {
        if (Enabled)
            PerformCheck(deltaTime);
    }
    protected abstract void PerformCheck(float deltaTime);
}
