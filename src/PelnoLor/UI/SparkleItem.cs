/*
 * A sparkle image that pulses in place, spending half its life growing and half shrinking. Setup
 * picks a new size and lifetime on every cycle, and with recreate it also moves to a random point
 * inset 50 units from the parent's edges. Its animation pauses while the first-payment dialog
 * shows its detailed view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI {
    public class SparkleItem : MonoBehaviour {
        private static int counter = 0;

        private const float fadeDuration = 0.2f;
        private const float scaleDuration = 0.5f;

        float lifetime;
        float lifetimeMax;

        RectTransform parent;
        bool recreate;
        bool replay;

        public static SparkleItem Create(RectTransform parent, bool recreate, bool replay, float lifetime) {
            if (parent == null) {
                throw new System.ArgumentNullException("source");
            }

            GameObject go = new GameObject("SparkleItem_" + (SparkleItem.counter++));
            go.transform.SetParent(parent);
            Image image = go.AddComponent<Image>();
            image.sprite = SpriteResources.Instance.Get(Sprites.Sparkle);

            Canvas.ForceUpdateCanvases();
            SparkleItem tmp = go.AddComponent<SparkleItem>();
            tmp.parent = parent;
            tmp.Setup(parent, lifetime, recreate, replay);

            return tmp;
        }

        private void Awake() {

        }

        private void Update() {
            // Returning before adding time freezes the sparkle at its current scale and keeps
            // lifetime from advancing while the detailed view is open.
            if (DialogContainer.Instance.Get<FirstPaymentDialog>().IsInDetailedView) {
                return;
            }

            lifetime += Time.deltaTime;
            if (lifetime >= lifetimeMax) {
                // Either flag restarts the cycle with the same lifetime; only recreate moves the
                // sparkle as well.
                if (recreate || replay) {
                    Setup(parent, lifetimeMax, recreate, replay);
                } else {
                    Destroy(gameObject);
                }
            } else {
                var t = lifetime / lifetimeMax;
                float size = 1;

                // With a 0.5 split the second branch covers every t past the midpoint; at t = 0.75
                // the shrink eases on (1 - 0.75) / 0.5 = 0.5.
                if (t <= scaleDuration) {
                    size = Easings.EaseOut(t / scaleDuration, EasingTypes.Back, 5, .3f);
                } else if (scaleDuration <= t) {
                    size = Easings.EaseOut((1 - t) / scaleDuration, EasingTypes.Back, 5, .3f);
                }

                transform.localScale = Vector3.one * size;
            }
        }

        private void Setup(RectTransform parent, float lifetime, bool recreate, bool replay) {
            SetSize(Mathf.RoundToInt(50 * UnityEngine.Random.Range(0.75f, 1.25f)));
            SetLifeTime(lifetime, recreate, replay);

            // Without recreate the sparkle stays where it was after parenting, so replay alone
            // pulses in one spot.
            if (recreate) {
                SetPosition(parent);
            }
        }

        /// <summary>
        /// Keeps a 50 unit margin from each edge; for a rect 200 wide starting at x = -100, X falls
        /// between -50 and 50.
        /// </summary>
        private void SetPosition(RectTransform parent) {
            float RandomOffset = 50f;
            float X = Random.Range(parent.rect.x + RandomOffset, (parent.rect.x - RandomOffset) + parent.rect.width);
            float Y = Random.Range(parent.rect.y + RandomOffset, (parent.rect.y - RandomOffset) + parent.rect.height);
            transform.AsRectTransform().localPosition = new Vector2(X, Y);
        }
        private void SetSize(float s) {
            RectTransform r = GetComponent<RectTransform>();
            if (r == null) {
                r = gameObject.AddComponent<RectTransform>();
            }
            r.sizeDelta = new Vector2(s, s);
        }
        private void SetLifeTime(float time, bool recreate, bool replay) {
            lifetime = 0;
            lifetimeMax = time;

            this.recreate = recreate;
            // Recreate implies replay, so a recreating sparkle never destroys itself.
            this.replay = recreate ? true : replay;
        }
    }
}
