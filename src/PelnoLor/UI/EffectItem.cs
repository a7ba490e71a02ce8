/*
 * A single flying reward icon that is created inactive and then, once active, grows in, travels
 * from a jittered source point to its destination, shrinks out and destroys itself. Create sets
 * the sprite, size, lifetime and start position; Update drives everything from the fraction of
 * lifetime used.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI {
    [System.Serializable]
    public class EffectItem : MonoBehaviour {
        private static int counter = 0;

        private const float randomOffset = 24f;
        private const float scaleDuration = 0.2f;

        /// <summary>
        /// Seconds elapsed and total seconds of the flight; their ratio selects the phase in
        /// Update.
        /// </summary>
        float lifetime;
        float lifetimeMax;

        [SerializeField]
        LogicalParent source;
        [SerializeField]
        LogicalParent destination;

        private void Awake() {

        }

        /// <summary>
        /// Does nothing until something activates the object, because Create leaves it inactive.
        /// </summary>
        private void Update() {
            lifetime += Time.deltaTime;
            if (lifetime >= lifetimeMax) {
                Destroy(gameObject);
            } else {
                // The first 20 percent of the lifetime pops the icon in and the last 20 percent
                // pops it out; for example, with a 1 second life at 0.9 s, t is 0.9 and the shrink
                // eases on (1 - 0.9) / 0.2 = 0.5.
                var t = lifetime / lifetimeMax;
                float size = 1;

                if (t <= scaleDuration) {                    
                    size = Easings.EaseOut(t / scaleDuration, EasingTypes.Back, 5, .3f);
                } else if (0.8f <= t) {
                    size = Easings.EaseOut((1 - t) / scaleDuration, EasingTypes.Back, 5, .3f);
                }

                transform.localScale = Vector3.one * size;

                // Movement happens only at full size, that is in the middle 60 percent, and the
                // progress is remapped onto 0 to 1; at t = 0.5 it is (0.5 - 0.2) / 0.6 = 0.5.
                if (size == 1) {
                    transform.AsRectTransform().anchoredPosition = Vector3.LerpUnclamped(source, destination, Easings.EaseInOut((t - scaleDuration) / (1 - (scaleDuration * 2)), EasingTypes.Back));
                }
            }
        }

        private void SetPosition(float x, float y) {
            RectTransform r = GetComponent<RectTransform>();
            if (r == null) {
                r = gameObject.AddComponent<RectTransform>();
            }
            r.position = new Vector3(x, y, 0);
        }
        private void SetSize(float s) {
            RectTransform r = GetComponent<RectTransform>();
            if (r == null) {
                r = gameObject.AddComponent<RectTransform>();
            }
            r.sizeDelta = new Vector2(s, s);
        }
        private void SetSprite(string name) {
            Image image = GetComponent<Image>();
            if (image == null) {
                image = gameObject.AddComponent<Image>();
            }
            // Names containing "med_" come from the medicine sprite set; all others come from the
            // general set.
            if (name.Contains("med_")) {
                image.sprite = SpriteResources.Instance.GetMedicine(name);
            } else {
                image.sprite = SpriteResources.Instance.Get(name);
            }
            image.preserveAspect = true;
        }
        private void SetLifeTime(float time) {
            lifetime = 0;
            lifetimeMax = time;
        }

        /// <summary>
        /// Throws on a null source or destination; the source point is shifted by a random offset
        /// of up to 24 units on each axis so that many icons do not start stacked.
        /// </summary>
        public static EffectItem Create(string name, RectTransform parent, RectTransform source, RectTransform destination, float lifetime) {
            if (source == null) {
                throw new System.ArgumentNullException("source");
            }


            if (destination == null) {
                throw new System.ArgumentNullException("destination");
            }

            GameObject go = new GameObject("EffectItem_" + (counter) + "(" + name + ")");
			go.transform.SetParent (parent);
            EffectItem effect = go.AddComponent<EffectItem>();
            effect.gameObject.SetActive(false);

            Vector2 offset = new Vector2(EffectItem.GetOffset(), EffectItem.GetOffset());
            effect.source = new LogicalParent(parent, source, offset);
            effect.destination = new LogicalParent(parent, destination);

            effect.SetSprite(name);
            int size;
            // Medicine icons are a fixed 90 units; other icons are 50 scaled by 0.75 to 1.25,
            // which rounds to roughly 38 to 62.
            if (name.Contains("med_")) {
                size = 90;
            } else {
                size = Mathf.RoundToInt(50 * UnityEngine.Random.Range(0.75f, 1.25f));
            }
            effect.SetSize(size);
            effect.SetLifeTime(lifetime);
            effect.transform.AsRectTransform().position = effect.source;

            return effect;
        }

        /// <summary>
        /// Returns a value between -24 and 24.
        /// </summary>
        private static float GetOffset() {
            return UnityEngine.Random.Range(-1.0f, 1.0f) * randomOffset;
        }
    }
}
