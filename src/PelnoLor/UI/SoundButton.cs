/*
 * A sound toggle: each click calls TurnOn or TurnOff depending on TurnedOn, then flips the flag
 * and shows img_IconOff exactly while TurnedOn is true.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public partial class SoundButton : UIItem
    {
        public bool TurnedOn
        {
            get;
            protected set;
        }

        private Image icon;

        public SoundButton()
        {
        }

        protected sealed override void Awake()
        {
            base.Awake();
            // Any failure while wiring, such as a missing Button or icon, is swallowed and leaves
            // the button unwired.
            try
            {
                base.GetComponent<Button>().onClick.AddListener(this.TurnOnOrOff);
                this.icon = (
                    from img in base.GetComponentsInChildren<Image>()
                    where img.name == "img_IconOff"
                    select img).FirstOrDefault<Image>();
                // Starts with TurnedOn false and the icon hidden, whatever TurnOn or TurnOff would
                // set.
                this.TurnedOn = false;
                this.icon.enabled = this.TurnedOn;
            }
            catch (System.Exception)
            {
            }
        }

        private void TurnOnOrOff()
        {
            if (this.TurnedOn)
            {
                this.TurnOff();
            }
            else
            {
                this.TurnOn();
            }
            this.TurnedOn = !this.TurnedOn;
            this.icon.enabled = this.TurnedOn;
        }
    }
}
