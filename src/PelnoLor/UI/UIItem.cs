/*
 * Base component for UI elements. It gives typed access to the RectTransform, a size with a
 * fallback to an AspectRatioFitter, the anchored position, the local scale and a focus flag. It
 * also provides RefreshMaterials and protected lookup helpers that forward to ComponentExtensions
 * with this component or a given root.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public abstract class UIItem : MonoBehaviour
    {
        /// <summary>
        /// Null when the object's transform is not a RectTransform, in which case the size and
        /// position members throw.
        /// </summary>
        public RectTransform Transform
        {
            get { return transform as RectTransform; }
        }

        public float Height
        {
            get
            {
                var height = Transform.rect.height;

                // A zero height is derived from the width when an AspectRatioFitter is in either
                // of the two listed modes: width 300 and aspectRatio 1.5 give 200. Other modes, or
                // no fitter, keep 0.
                if (height == 0f)
                {
                    var fitter = GetComponent<AspectRatioFitter>();

                    if (fitter != null)
                    {
                        var aspect = fitter.aspectRatio;

                        if (fitter.aspectMode == AspectRatioFitter.AspectMode.WidthControlsHeight)
                            height = Transform.rect.width/aspect;
                        else
                            if (fitter.aspectMode == AspectRatioFitter.AspectMode.HeightControlsWidth)
                                height = Transform.rect.width/aspect;
                    }
                }

                return height;
            }
        }

        public float Width
        {
            get
            {
                var width = Transform.rect.width;

                // Mirror of Height: a zero width becomes height times aspectRatio, so height 200
                // with aspectRatio 1.5 gives 300.
                if (width == 0f)
                {
                    var fitter = GetComponent<AspectRatioFitter>();

                    if (fitter != null)
                    {
                        var aspect = fitter.aspectRatio;

                        if (fitter.aspectMode == AspectRatioFitter.AspectMode.WidthControlsHeight)
                            width = Transform.rect.height*aspect;
                        else
                            if (fitter.aspectMode == AspectRatioFitter.AspectMode.HeightControlsWidth)
                                width = Transform.rect.height*aspect;
                    }
                }

                return width;
            }
        }

        /// <summary>
        /// Position relative to the element's anchors; CollectibleUpdatePanel tweens this value.
        /// </summary>
        public Vector2 Position
        {
            get { return Transform.anchoredPosition; }
            set { Transform.anchoredPosition = value; }
        }

        public Vector3 Scale
        {
            get { return transform.localScale; }
            set { transform.localScale = value; }
        }

        public bool IsFocused
        {
            get { return isFocused; }
            set { isFocused = value; }
        }

        private bool isFocused;

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Reuses the attached UIOverlay or adds one, so repeated calls never stack overlays.
        /// </summary>
        protected void RefreshMaterials()
        {
            var l = GetComponent<UIOverlay>();

            if (!l)
                l = gameObject.AddComponent<UIOverlay>();

            l.SetMaterialsForGraphics();
        }

        protected T GetComponentInAnchestorsByName<T>(string name) => ComponentExtensions.GetComponentInAnchestorsByName<T>(this, name);
        protected T GetComponentInAnchestorsByName<T>(Component root, string name) => root.GetComponentInAnchestorsByName<T>(name);
        protected T GetComponentInAnchestor<T>() => ComponentExtensions.GetComponentInAnchestor<T>(this);
        protected T GetComponentInAnchestor<T>(Component root) => root.GetComponentInAnchestor<T>();
        protected T[] GetComponentsInAnchestors<T>() => ComponentExtensions.GetComponentsInAnchestors<T>(this);
        protected T[] GetComponentsInAnchestors<T>(Component root) => root.GetComponentsInAnchestors<T>();
        protected T GetComponentInPredecessors<T>() => ComponentExtensions.GetComponentInPredecessors<T>(this);
    }
}
