/*
 * Creates star effect instances from prefabs and runs a coroutine that rocks a transform back and
 * forth. Prefab paths are held in a static table and each prefab is loaded on first use, then
 * cached for later instances. Only the Star type produces anything at present: both Create
 * overloads return null for every other type. The wiggle coroutine swings while its check returns
 * true, then eases the rotation back to zero before it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class EffectFactory {
    public enum Types {
        Sparkle,
        Star,
        Progressbar,
        StarSimple,

    }

    /// <summary>
    /// Pairs an effect type with a resource path and lazily caches the prefab loaded from it.
    /// </summary>
    private class EffectPrefab {
        private string path;

        public EffectPrefab(Types type, string path) {
            Type = type;
            this.path = path;
        }

        private GameObject prefab;

        /// <summary>
        /// Loads through PrefabResources only while the cached reference is null, so later calls
        /// reuse the same prefab.
        /// </summary>
        public GameObject Get() {
            if (prefab == null) {
                prefab = PrefabResources.Instance.Get(path);
            }
            return prefab;
        }

        public Types Type { get; private set; }
    }

    private const float wiggleDuration = 0.8f;
	private const float wiggleMaxRotation = 3f;
	private const float wiggleOvershoot = 8f;
	private const float wigglePeriod = 0.3f;

	private readonly static List<EffectPrefab> prefabs = new List<EffectPrefab>() {
            new EffectPrefab(Types.Star, "Prefabs/UI/Effects/effect_Star"),
            new EffectPrefab(Types.Sparkle, "Prefabs/UI/Effects/effect_Sparkle"),
            new EffectPrefab(Types.Progressbar, "Prefabs/UI/Effects/effect_Progressbar"),
            new EffectPrefab(Types.StarSimple, "Prefabs/UI/Effects/effect_StarSimple")
        };
	/// <summary>
	/// Rotation limits of plus and minus wiggleMaxRotation degrees about the Z axis; the Back
	/// easing in the wiggle pushes past them by its overshoot.
	/// </summary>
	private readonly static Quaternion leftWiggleMax = Quaternion.Euler(0, 0, wiggleMaxRotation);
	private readonly static Quaternion rightWiggleMax = Quaternion.Euler(0, 0, -wiggleMaxRotation);

    /// <summary>
    /// Places a fresh instance under the parent without keeping world position and resets its scale
    /// to one; callers must handle a null return for non-Star types.
    /// </summary>
    public static GameObject Create(Types type, RectTransform parent) {
        if(type != Types.Star) {
            return null;
        }

        if (parent == null) {
            throw new ArgumentNullException("parent");
        }

        EffectPrefab prefab = prefabs.Where(p => p.Type == type).FirstOrDefault();
        if (prefab == null) {
            throw new ArgumentException("Unable to find prefab for type! " + type);
        }
        GameObject instance = GameObject.Instantiate(prefab.Get());
        instance.transform.SetParent(parent, false);
        instance.transform.localScale = Vector3.one;
        return instance;
    }
    /// <summary>
    /// Unlike the simpler overload, this one plays the star sound and applies the given scale and
    /// an offset translation.
    /// </summary>
    public static GameObject Create(Types type, RectTransform parent, Vector3 scale, Vector3 offset) {
        if (type != Types.Star) {
            return null;
        }

        if (parent == null) {
            throw new ArgumentNullException("parent");
        }

        EffectPrefab prefab = prefabs.Where(p => p.Type == type).FirstOrDefault();
        if (prefab == null) {
            throw new ArgumentException("Unable to find prefab for type! " + type);
        }

		if(type.Equals(Types.Star)) {
			SoundManager.Instance.InvokeSound(SoundManager.Sounds.StarAnim);
		}

        GameObject instance = GameObject.Instantiate(prefab.Get());
        instance.transform.SetParent(parent, false);
        instance.transform.localScale = scale;
        instance.transform.Translate(offset);
        return instance;
    }
    /// <summary>
    /// Meant to run as a coroutine; check is polled once per step, so the wiggle keeps going until
    /// it returns false.
    /// </summary>
    public static IEnumerator WiggleWiggleWiggle(Transform transform, Func<bool> check) {
		// Starting at half the duration begins the first swing midway, so the motion does not jump
		// from a full tilt.
		float timer = wiggleDuration / 2f;
		bool toLeft = true;

		while(check()) {
			timer += Time.deltaTime;

			float lerp = Easings.EaseInOut(timer / wiggleDuration, EasingTypes.Back, wiggleOvershoot, wigglePeriod);
			if(toLeft) {
				transform.localRotation = Quaternion.LerpUnclamped (rightWiggleMax, leftWiggleMax, lerp);
			} else {
				transform.localRotation = Quaternion.LerpUnclamped (leftWiggleMax, rightWiggleMax, lerp);
			}

			// At the end of a swing the direction flips and the timer resets without yielding, so
			// the next swing is applied in the same frame.
			if(timer >= wiggleDuration) {
				toLeft = !toLeft;
				timer = 0;
			} else {
				yield return null;
			}
		}

		// After the check fails, the rotation eases linearly from wherever it stopped back to zero
		// over one wiggle duration.
		Quaternion from = transform.localRotation;
		Quaternion to = Quaternion.Euler(0, 0 ,0);
		timer = 0;

		while(timer < wiggleDuration) {
			transform.localRotation = Quaternion.LerpUnclamped (from, to, timer / wiggleDuration);
			timer += Time.deltaTime;

			yield return null;
		}

		transform.localRotation = to;
	}
}
