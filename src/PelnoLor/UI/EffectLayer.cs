/*
 * Queues reward icons and releases them one at a time so a reward appears as a stream flying to
 * its HUD counter. Generate picks the count, plays the matching sound, resolves the destination
 * and creates inactive icons; Update counts down a short random delay and activates the next
 * queued icon each time it runs out. One instance is kept as the shared Instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace PelnoLor.UI {
    public class EffectLayer : MonoBehaviour {

        public enum EffectTypes {
            Experience,
            SoftCurrency,
            HardCurrency,
            Books,

            TreatmentTime,
            RecoveryTime,

            Medicines
        }

        public static EffectLayer Instance { get; private set; }

        float timer;

		readonly Queue<EffectItem> items = new Queue<EffectItem>();

        private void Awake() {
            // A second layer destroys only this component, leaving its GameObject in place.
            if (Instance == null) {
                Instance = this;
            } else if (Instance != this) {
                Destroy(this);
            }

            if (transform.root == null) {
                DontDestroyOnLoad(gameObject);
            }
        }

        private void Update() {

            // A timer at or below zero means the queue is idle; it is rearmed only while items
            // remain, so Update stops dequeuing once the queue is empty until Generate runs again.
            if (timer > 0) {
                timer -= Time.deltaTime;
                if (timer <= 0) {
                    EffectItem item = items.Dequeue();
                    item.gameObject.SetActive(true);
                    if (items.Count > 0) {
                        timer = UnityEngine.Random.Range(0.005f, 0.015f);
                    }
                }
            }
        }

        static readonly string[] supported = { "Experience", "SoftCurrency", "HardCurrency" };
        /// <summary>
        /// Destination is optional and resolved by name when null; calling again while icons are
        /// still queued resets the release timer.
        /// </summary>
        public void Generate(int amount, string name, RectTransform source, RectTransform destination = null) {
            // Non-medicine amounts are compressed logarithmically, while medicine counts are used
            // as given.
            if (!name.Contains("med_")) {
                amount = ClampAmount(amount);
            }
            // Any name containing "time" always shows a single icon, overriding the clamp;
            // TreatmentTime and RecoveryTime take this branch.
            if (name.ToLower().Contains("time")) {
                amount = 1;
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.Clock);
            } else if (name.ToLower().Equals("softcurrency")) {
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.Coins);
            } else if (name.ToLower().Equals("experience")) {
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.XP);
            } else if (name.ToLower().Equals("hardcurrency")) {
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.Elixir);
            } else if (name.Contains("med_") || name.ToLower().Equals("books")) {
				SoundManager.Instance.InvokeSound(SoundManager.Sounds.Collectibles);
            }

            if (destination == null) {
                destination = FindDestinationObject(name);
            }
            
            for(int i = 0; i < amount; i++) {
                // Each icon lives 0.9 to 1.05 seconds.
                EffectItem item = EffectItem.Create(name, transform.AsRectTransform(), source, destination, UnityEngine.Random.Range(0.6f, 0.7f) * 1.5f);
                // First sibling draws beneath the other children, and the zero scale keeps it
                // invisible before its own Update sizes it.
                item.transform.SetAsFirstSibling();
                item.transform.localScale = Vector3.zero;
                items.Enqueue(item);
            }

            if (items.Count > 0) {
                timer = UnityEngine.Random.Range(0.05f, 0.025f);
            }
        }

        public void Generate(int amount, EffectTypes type, RectTransform source, RectTransform destination = null) {
            Generate(amount, type.ToString(), source, destination);
        }

        /// <summary>
        /// Maps a reward to 5 + round(1.5 · ln amount), kept between 5 and 50; for example, 1 gives
        /// 5, 100 gives 5 + 7 = 12 and 1000 gives 5 + 10 = 15.
        /// </summary>
        private static int ClampAmount(int amount) {
            return Mathf.Clamp(5 + Mathf.RoundToInt(Mathf.Log(amount) * 1.5f), 5, 50);
        }

        /// <summary>
        /// Medicine rewards fly to the books counter; names with no case, such as Medicines or the
        /// time types, fall back to the HUD's own rect.
        /// </summary>
        private static RectTransform FindDestinationObject(string itemName) {
            if (itemName.Contains("med_")) {
                return HUD.Instance.Information.Books;
            }

            switch (itemName.ToLower()) {
                case "experience":
                case "expirience":
                    return HUD.Instance.Information.Expirience;
                case "softcurrency":
                    return HUD.Instance.Information.SoftCurrency;
                case "hardcurrency":
                    return HUD.Instance.Information.HardCurrency;
                case "books":
                case "book":
                    return HUD.Instance.Information.Books;
            }

			if (HUD.Instance != null) {
				return HUD.Instance.gameObject.GetComponent<RectTransform>();
			} else {
				throw new System.ArgumentException("unable to find item destination for " + itemName, "defaultItemName");
			}
        }
    }
}
