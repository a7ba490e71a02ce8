/*
 * The HUD's root in the scene, to which every HUDItem adds itself in its Awake; nothing asks for the
 * items, so none are kept. The first container becomes the shared Instance.
 */
using UnityEngine;

namespace PelnoLor.UI
{
    public class HUDContainer : MonoBehaviour
    {
        public static HUDContainer Instance { get; private set; }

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
        }
    }
}
