/*
 * Singleton screen that spins two images, img_Corona and img_Loading, every frame and shows a
 * loading message set through SetLoadingState.
 */
using PelnoLor;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class GPSPUI : MonoBehaviour
    {
        public static GPSPUI Instance { get; private set; }

        private ShineRotation shine;
        private ShineRotation loading;
        private Text loadingState;

        private void Awake()
        {
            // Only the first instance is kept; a later one destroys its GameObject and returns
            // before any lookup.
            if (Instance == null)
                Instance = this;
            else
            {
                Destroy(gameObject);
                return;
            }

            shine = new ShineRotation(this.GetComponentInAnchestorsByName<Image>("img_Corona").transform);
            loading = new ShineRotation(this.GetComponentInAnchestorsByName<Image>("img_Loading").transform);
            loadingState = this.GetComponentInAnchestorsByName<Text>("txt_Loading");
        }

        private void Update()
        {
            shine?.Rotate();
            loading?.Rotate();
        }

        public void SetLoadingState(string str)
        {
            loadingState.text = str;
        }

        private class ShineRotation
        {
            private Transform toRotate;
            private const float speed = -0.1f;

            public ShineRotation(Transform toRotate)
            {
                this.toRotate = toRotate;
            }

            /// <summary>
            /// Turns the transform by -0.1 degrees about its local z axis per call, unscaled by
            /// frame time, so one full turn takes 3600 frames.
            /// </summary>
            public void Rotate()
            {
                toRotate.Rotate(0f, 0f, speed);
            }
        }
    }
}
