/*
 * Fades a scroll view's scrollbar and its edge shading according to mouse input and scroll
 * position. Awake takes the ScrollRect's vertical scrollbar, or the horizontal one if there is
 * none, hides its CanvasGroup, and finds two blend overlays by name: top or right, and bottom or
 * left. Each frame, Update fades the scrollbar in on a mouse press and out on a release. It then
 * steps any running fades and starts new blend fades from the scrollbar value. An overlay fades in
 * while the view is away from its end and fades out once the view reaches that end. All steps are
 * per frame, not per second.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

namespace PelnoLor.UI
{
	public class ScrollbarFade : UIItem
	{
		#region Methods
		
		protected sealed override void Awake()
        {
            base.Awake();
            
            // Any exception while looking up components ends Awake quietly, leaving the remaining
            // fields unset.
            try
            {
                scrollbar = GetComponent<ScrollRect>().verticalScrollbar;

                // Fallback if we got a wrong scrollbar.
                if (scrollbar == null)
                    scrollbar = GetComponent<ScrollRect>().horizontalScrollbar;

                fadeScrollbar = scrollbar.GetComponent<CanvasGroup>();
                fadeScrollbar.alpha = 0;

                foreach (var c in GetComponentsInChildren<CanvasGroup>())
                    switch (c.name)
                    {
                        case "img_BlendTop":
                        case "img_BlendRight":
                            // A horizontal view's right overlay takes the top role and the left
                            // overlay takes the bottom role, so one pair of fields serves either
                            // orientation.
                            blendTop = c;
                            blendTop.alpha = 0;
                            break;

                        case "img_BlendBottom":
                        case "img_BlendLeft":
                            blendBottom = c;
                            blendBottom.alpha = 0;
                            break;
                    }
            }
            catch (System.Exception)
            {
                return;
            }
        }
		
        private void fade(String fadeMode)
        {
            switch (fadeMode)
            {

                case "in":
                    // Fading in adds 0.25 per frame, so it takes four frames from 0 to 1. Fading
                    // out subtracts 0.02 per frame, so it takes fifty frames.
                    fadeScrollbar.alpha += 0.25f;
                    if (fadeScrollbar.alpha == 1)
                        fading = false;
                    break;
                case "out":
                    fadeScrollbar.alpha -= 0.02f;
                    if (fadeScrollbar.alpha == 0)
                        fading = false;
                    break;
            }

        }

        /// <summary>
        /// The fading parameter is a copy. When a fade ends, only the flag field of the matching
        /// overlay is cleared.
        /// </summary>
        private void fadeBlend(CanvasGroup blend, String fadeMode, bool fading)
        {
            switch (fadeMode)
            {

                case "in":
                    // Overlays step 0.1 per frame, so a full fade takes ten frames.
                    blend.alpha += 0.1f;
                    if (blend.alpha == 1)
                        fading = false;
                    break;
                case "out":
                    blend.alpha -= 0.1f;
                    if (blend.alpha == 0)
                        fading = false;
                    break;
            }

            if (!fading)
            {
                if (blend == blendTop)
                    blendFadingTop = false;
                else if (blend == blendBottom)
                    blendFadingBottom = false;
            }

        }

        private void Update()
        {
            // A release is checked before a press, so it wins if both happen in the same frame.
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
            {
                fading = true;
                fadeMode = "out";
            }
            else if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                fading = true;
                fadeMode = "in";
            }

            if (fading)
                fade(fadeMode);

            if (blendFadingBottom)
                fadeBlend(blendBottom, blendModeBottom, blendFadingBottom);

            if (blendFadingTop)
                fadeBlend(blendTop, blendModeTop, blendFadingTop);

            // A top fade starts only from a fully clear or fully opaque overlay, so a fade that is
            // already running isn't restarted. A value of 1 is the top end of the scrollbar.
            if (scrollbar.value != 1 && blendTop.alpha == 0)
            {
                blendModeTop = "in";
                blendFadingTop = true;
            }
            else if (scrollbar.value == 1 && blendTop.alpha == 1)
            {
                blendModeTop = "out";
                blendFadingTop = true;
            }

            // The bottom overlay mirrors the top one, using 0 as its end value.
            if (scrollbar.value != 0 && blendBottom.alpha == 0)
            {
                blendModeBottom = "in";
                blendFadingBottom = true;
            }
            else if (scrollbar.value == 0 && blendBottom.alpha == 1)
            {
                blendModeBottom = "out";
                blendFadingBottom = true;
            }


        }

		#endregion
		
        #region Members

        private CanvasGroup fadeScrollbar;

        private Scrollbar scrollbar;

        private CanvasGroup blendTop;
        private bool blendFadingTop;

        private CanvasGroup blendBottom;
        private bool blendFadingBottom;

        private bool fading;

        /// <summary>
        /// Initial fade directions used before Update first sets a mode.
        /// </summary>
        private String blendModeTop = "in";

        private String blendModeBottom = "out";

        private String fadeMode = "in";
        #endregion

    } // End of class.
	
} // End of namespace.
