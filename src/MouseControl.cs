/*
 * Polls the mouse each frame and turns button and wheel state into press, click, release, drag and
 * zoom calls on PlayerInputEvent.Instance. Each tracked button keeps a MouseButtonInfo with its
 * flags, its last two positions and a click countdown. PerformCheck handles press, then hold, then
 * release for each button, so a press and a release in the same frame are both seen. It then
 * checks the scroll wheel and zooms by plus or minus ZoomSensitivity.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


    public class MouseControl : InputControl
    {
        private static int counter = 0;
        /// <summary>
        /// Release is the only thing that clears dragged, so once set it stays set for the rest of
        /// the press.
        /// </summary>
        private class MouseButtonInfo
        {
            public bool pressed;
            public bool dragged { get; private set; }
            public Vector2 current, old;
            public float clickTimer;

            public MouseButtonInfo(float clickTimer)
            {
                this.clickTimer = clickTimer;
            }

            /// <summary>
            /// Reports a move when the new position is at least threshold away from old, then
            /// shifts current into old. For example, with threshold 1, a press at (0,0), then
            /// (0.6,0), then (1.2,0): the second move reports, because it is measured against the
            /// press point.
            /// </summary>
            public bool Move(Vector3 current, float threshold)
            {
                bool result = (old - (Vector2)current).magnitude >= threshold;
                dragged |= result;
                
                old = this.current;
                this.current = current;

                return result;
            }

            public void Press(Vector3 current, float clickThreshold)
            {
                this.pressed = true;
                this.current = current;
                this.old = current;
                this.clickTimer = clickThreshold;
            }

            public void Release(Vector3 current)
            {
                this.pressed = false;
                this.current = current;
                this.old = current;
                this.dragged = false;
            }

            public override string ToString()
            {
                return string.Format("Pressed={0}, Timer={1:0.00}", pressed, clickTimer);
            }
        }

        readonly Dictionary<int, MouseButtonInfo> buttons = new Dictionary<int, MouseButtonInfo>();

        public MouseControl()
        {
                buttons.Add(0, new MouseButtonInfo(0f));
        }

        protected override void PerformCheck(float deltaTime)
        {
            MouseButtonInfo info;
            foreach (int button in buttons.Keys)
            {
                info = buttons[button];

                // A press that starts over a UI element is skipped, but the later button-up still
                // sends PerformRelease, without a click.
                if (Input.GetMouseButtonDown(button) && !EventSystemExtension.IsPointerOverAnUserInterfaceInstance(EventSystem.current))
                {
                    info.Press(Input.mousePosition, ClickThreshold);
                    PlayerInputEvent.Instance.PerformPress(button, info.current);
                }

                if (info.pressed)
                {
                    info.clickTimer -= deltaTime;
                    if (button == 0 && Input.GetMouseButton(button))
                    {
                        // Before the first drag step the move must reach DragThreshold. After it,
                        // threshold 0 makes every Move report, so PerformDrag fires on each held
                        // frame, even without motion.
                        if (info.dragged)
                        {
                            if (info.Move(Input.mousePosition, 0f))
                                PlayerInputEvent.Instance.PerformDrag(info.current);
                        }
                        else 
                        {
                            if (info.Move(Input.mousePosition, DragThreshold))                            
                                PlayerInputEvent.Instance.StartDrag(info.current);       
                        }
                    }
                }

                if (Input.GetMouseButtonUp(button))
                {
                    // A drag ends with EndDrag only; no click or release is sent.
                    if (info.dragged)
                    {
                        info.Release(Input.mousePosition);
                        PlayerInputEvent.Instance.EndDrag(info.current);                        
                    }
                    else
                    {
                        bool wasPressed = info.pressed; // if not already pressed this frame
                        info.Release(Input.mousePosition);

                        // A click needs a press seen here and a release inside the countdown. With
                        // 0.25, a release after 0.2 s leaves 0.05 and clicks; a release after 0.3
                        // s leaves −0.05 and only releases.
                        if (wasPressed && info.clickTimer >= 0f)
                            PlayerInputEvent.Instance.PerformClick(button, info.current);

                        PlayerInputEvent.Instance.PerformRelease(button, info.current);
                    }
                }
            }

            if (Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
            {
                PlayerInputEvent.Instance.PerformZoom(ZoomSensitivity);
            }
            else if (Input.GetAxis("Mouse ScrollWheel") < 0f) // back
            {
                PlayerInputEvent.Instance.PerformZoom(-ZoomSensitivity);
            }
        }

        
    }
