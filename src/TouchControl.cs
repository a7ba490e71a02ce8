/*
 * Turns touches into PlayerInputEvent calls for button 0: a finger landing outside the UI presses,
 * moving DragThreshold from the press point starts a drag, and lifting without a drag gives a
 * click, if within ClickThreshold, then a release. The fields carry one gesture across calls, so
 * each later phase acts only if Began set pressed. Two or more fingers end that gesture and
 * pinch-zoom.
 */
using UnityEngine;
using UnityEngine.EventSystems;


    public class TouchControl : InputControl
    {
        private bool pressed;
        private bool dragged;
        private float clickTimer;
        private Vector2 current;
        private float pinchDistance;

        protected override void PerformCheck(float deltaTime)
        {
            // The press ends before zooming, so a pinch never also clicks; the finger left
            // afterwards is ignored until it lifts and touches again, since pressed is now false.
            if (Input.touchCount >= 2)
            {
                if (pressed)
                    Cancel();

                PerformPinch(Input.GetTouch(0), Input.GetTouch(1));
                return;
            }

            pinchDistance = 0f;

            if (Input.touchCount == 0)
                return;

            Touch touch = Input.GetTouch(0);

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    if (EventSystemExtension.IsPointerOverAnUserInterfaceInstance(EventSystem.current))
                        break;

                    pressed = true;
                    dragged = false;
                    // Counted down only in Moved and Stationary frames; with ClickThreshold 0.3
                    // and a finger held 0.4 seconds the timer ends at -0.1, so Ended sends only
                    // the release.
                    clickTimer = ClickThreshold;
                    current = touch.position;
                    PlayerInputEvent.Instance.PerformPress(0, current);
                    break;

                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    if (!pressed)
                        break;

                    clickTimer -= deltaTime;
                    if (dragged)
                    {
                        if (touch.position != current)
                        {
                            current = touch.position;
                            PlayerInputEvent.Instance.PerformDrag(current);
                        }
                    }
                    else if ((touch.position - current).magnitude >= DragThreshold)
                    {
                        // With DragThreshold 10, a move of (6, 8) from the press point reaches 10
                        // and starts the drag, reported at the new position, not the press point.
                        dragged = true;
                        current = touch.position;
                        PlayerInputEvent.Instance.StartDrag(current);
                    }
                    break;

                case TouchPhase.Ended:
                    if (!pressed)
                        break;

                    current = touch.position;
                    // A dragged finger ends through Cancel with EndDrag alone, without click or
                    // release.
                    if (dragged)
                    {
                        Cancel();
                        break;
                    }

                    pressed = false;
                    if (clickTimer >= 0f)
                        PlayerInputEvent.Instance.PerformClick(0, current);

                    PlayerInputEvent.Instance.PerformRelease(0, current);
                    break;

                case TouchPhase.Canceled:
                    if (pressed)
                        Cancel();
                    break;
            }
        }

        // Ends a press without a click: a drag ends, a press is released.
        private void Cancel()
        {
            pressed = false;
            if (dragged)
                PlayerInputEvent.Instance.EndDrag(current);
            else
                PlayerInputEvent.Instance.PerformRelease(0, current);
            dragged = false;
        }

        // Two fingers moving apart zoom in, moving together zoom out: one step of ZoomSensitivity per DragThreshold of change.
        private void PerformPinch(Touch first, Touch second)
        {
            float distance = (first.position - second.position).magnitude;

            // The first pinch frame only records the distance; with DragThreshold 10, a jump from
            // 100 to 125 in one frame gives one zoom step, not two, and 125 becomes the baseline.
            if (pinchDistance <= 0f)
            {
                pinchDistance = distance;
            }
            else if (Mathf.Abs(distance - pinchDistance) >= DragThreshold)
            {
                PlayerInputEvent.Instance.PerformZoom(distance > pinchDistance ? ZoomSensitivity : -ZoomSensitivity);
                pinchDistance = distance;
            }
        }
    }
