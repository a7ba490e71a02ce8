/*
 * Registry of the HUD items in the scene: every HUDItem adds itself in its Awake. The first
 * container becomes the shared Instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelnoLor.UI
{
    public class HUDContainer : MonoBehaviour
    {
        public static HUDContainer Instance { get; private set; }

        private readonly List<HUDItem> items = new List<HUDItem>();

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(this);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Add(HUDItem item)
        {
            if (!items.Contains(item))
            {
                items.Add(item);
            }
        }
    }
}
