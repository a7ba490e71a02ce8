/*
 * Applies a named style from the style module to its GameObject on Awake or whenever RefreshStyle
 * is called. The module is resolved through ModuleManager and shared by all instances.
 */
using System;
using Alvario.Modules.Core;
using UnityEngine;

namespace Alvario.Modules.Styles
{
    public class StyleBehaviour : MonoBehaviour
    {
        protected static IStyleModule styler;

        public string StyleName = "default";

        protected virtual void Awake()
        {
            RefreshStyle();
        }

        public virtual void RefreshStyle()
        {
            // Resolution is retried on each call until ModuleManager returns a module.
            if (styler == null)
            {
                styler = ModuleManager.GetModule<IStyleModule>();
                if (styler == null) { return; }
            }

            // The name "default" applies nothing; any exception from applying is swallowed, so a
            // bad style name leaves the object unchanged.
            if (StyleName != "default")
            {
                try
                {
                    styler.ApplyStyleOnGameObject(StyleName, gameObject);
                }
                catch (Exception)
                {
                    //noop
                }
            }
        }
    }
}
