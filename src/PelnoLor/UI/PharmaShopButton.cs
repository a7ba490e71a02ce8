/*
 * Holds two medicine items and hands each one to the matching sub-button, chosen by whether the
 * button's name contains Left or Right.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class PharmaShopButton : UIItem
    {
        private MedicineItem left;

        private MedicineItem right;

        public PharmaShopButton()
        {
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Both items are required; a null throws before anything is stored.
        /// </summary>
        public void Setup(MedicineItem left, MedicineItem right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }
            this.left = left;
            this.right = right;
            foreach (Button componentsInAnchestor in this.GetComponentsInAnchestors<Button>())
            {
                if (componentsInAnchestor.name.Contains("Left"))
                {
                    componentsInAnchestor.GetComponent<MedShopButton>().Setup(left);
                }
                // A button whose name holds both words is set up with left and then right, so
                // right wins.
                if (!componentsInAnchestor.name.Contains("Right"))
                {
                    continue;
                }
                componentsInAnchestor.GetComponent<MedShopButton>().Setup(right);
            }
        }
    }
}
