/*
 * A sparkle image that appears at a random point inside its parent, pops in and out, and then
 * either restarts at a new spot or destroys itself. Create builds the object and Setup randomizes
 * size, position and lifetime; each Update scales it by the shared origin vector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI {
	public class Spark : MonoBehaviour {
        private static int counter = 0;

        private const float scaleDuration = 0.2f;

        float lifetime;
        float lifetimeMax;

		RectTransform parent;
		bool replay;

		/// <summary>
		/// Static, so every spark uses the scale from the most recent Create call for its size and
		/// pulse.
		/// </summary>
		static Vector3 origin;

        public static Spark Create(RectTransform parent, bool replay, Vector3 scale) {
            if (parent == null) {
                throw new System.ArgumentNullException("source");
            }

            GameObject go = new GameObject("Spark" + (counter++));
            go.transform.SetParent(parent);
            Image image = go.AddComponent<Image>();
            image.sprite = SpriteResources.Instance.Get(Sprites.Sparkle);

			origin = scale;
			go.transform.Translate(origin);

            // Forces a layout pass so that the parent's rect is current before Setup picks a
            // position inside it.
            Canvas.ForceUpdateCanvases();
            Spark spark = go.AddComponent<Spark>();
            spark.parent = parent;
            // Lifetime is 0.72 to 0.84 seconds; replaying sparks keep that same lifetime on every
            // cycle.
            spark.Setup(parent, UnityEngine.Random.Range(0.6f, 0.7f) * 1.2f, replay);

            return spark;
        }

        private void Update() {
            lifetime += Time.deltaTime;
            if (lifetime >= lifetimeMax) {
				// A replaying spark gets a new size and position and starts a fresh cycle instead
				// of being removed.
				if(replay) {
					Setup(parent, lifetimeMax, replay);
				} else {
					Destroy (gameObject);
				}
            } else {
                var t = lifetime / lifetimeMax;
                float size = 1;

                // Grows over the first 20 percent of the cycle and shrinks over the last 20
                // percent, multiplying the shared origin scale.
                if (t <= scaleDuration) {                    
                    size = Easings.EaseOut(t / scaleDuration, EasingTypes.Back, 5, .3f);
                } else if (0.8f <= t) {
                    size = Easings.EaseOut((1 - t) / scaleDuration, EasingTypes.Back, 5, .3f);
                }

				transform.localScale = origin * size;
            }
        }
        private void Setup(RectTransform parent, float lifetime, bool replay) {
            SetSize(Mathf.RoundToInt(50 * UnityEngine.Random.Range(0.75f, 1.25f)));
			SetPosition(parent);
			SetLifeTime(lifetime, replay);
        }
		private void SetSize(float s) {
			RectTransform r = GetComponent<RectTransform>();
			if (r == null) {
				r = gameObject.AddComponent<RectTransform>();
			}
			// The Vector3 origin becomes a Vector2 here, so only its X and Y scale the side length
			// s.
			r.sizeDelta = origin * s;
		}
		private void SetPosition(RectTransform parent) {
			// With zero inset the point can lie anywhere in the parent rect, edges included.
			float RandomOffset = 0f;
			float X = Random.Range(parent.rect.x + RandomOffset, (parent.rect.x - RandomOffset) + parent.rect.width);
			float Y = Random.Range(parent.rect.y + RandomOffset, (parent.rect.y - RandomOffset) + parent.rect.height);
			transform.AsRectTransform().localPosition = new Vector2(X, Y);
		}
        private void SetLifeTime(float time, bool replay) {
            lifetime = 0;
            lifetimeMax = time;
			this.replay = replay;
        }
	}
}
