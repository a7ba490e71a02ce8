/*
 * Builds a row of up to three selectable doctor options and lays them out by count. The options
 * come from the first two entries of a specification selection plus an optional attribute. A
 * nested factory instantiates each option from one shared prefab and attaches a property view to
 * its button. Setup then sets the horizontal padding from how many options exist and selects the
 * first. The created options are kept in a list that Clear destroys and empties. Disabling the
 * panel calls Clear. Setup only appends, so it expects Clear or a disable between calls.
 */
using NonPlayerCharacter.Doctors;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Object = UnityEngine.Object;



namespace PelnoLor.UI
{
    using Attribute = NonPlayerCharacter.Doctors.Attribute;
    using Specification = NonPlayerCharacter.Doctors.Specification;
    using SpecificationSelection = NonPlayerCharacter.Doctors.SpecificationSelection;

    public class DoctorSkillOptionsPanel
        :UIItem
    {
        /// <summary>
        /// The two Create overloads differ only in where the name comes from and in which
        /// DoctorPropertyFactory overload builds the property view. Changes to layout or sizing
        /// must be made in both.
        /// </summary>
        private static class OptionFactory
        {
            private const string path = "Prefabs/UI/Dialogs/Doctor/panel_DoctorOption";

            /// <summary>
            /// Offset of the property view inside the option's button. It is applied after
            /// reparenting, so it is relative to the button.
            /// </summary>
            private static readonly Vector2 position = new Vector2(0f, 8f);
            private const float scale = 1.25f;
            private const float size = 0.85f;

            public static DoctorOption Create(Transform parent, Attribute attr)
            {
                GameObject instance = Object.Instantiate(PrefabResources.Instance.Get(path));

                // The option is named "Option" followed by the camel-case form of the attribute's
                // type string.
                instance.name = "Option" + attr.Type.FromUnderscoreToCamelCase();

                instance.transform.SetParent(parent, false);
                instance.transform.localScale = Vector3.one * size;

                DoctorOption option = instance.GetComponent<DoctorOption>();

                //By default all options need to be in a specific ratio. This is for the end-Dialog, since rewards are identified here.
                AspectRatioFitter aspectRatioFitter = option.GetComponent<AspectRatioFitter>();
                aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
                aspectRatioFitter.aspectRatio = 1f;
                // but we do not need this now, since we need the default behavior from an prefab.
                LayoutElement layoutElement = option.GetComponent<LayoutElement>();
                // Object.Destroy takes effect at the end of the frame, so the layout element is
                // still present for the rest of this call.
                Object.Destroy(layoutElement);

                DoctorProperty doctorProperty = DoctorPropertyFactory.Create(attr, true);
                doctorProperty.transform.SetParent(option.GetComponentInChildren<Button>().transform);
                doctorProperty.Transform.anchoredPosition = position;
                // The property's local scale is size times scale, 0.85 × 1.25 = 1.0625. It is set
                // after SetParent, so it overrides whatever scale reparenting kept.
                doctorProperty.transform.localScale = Vector3.one * size * scale;

                return option;
            }

            public static DoctorOption Create(Transform parent, Specification spec)
            {
                GameObject instance = Object.Instantiate(PrefabResources.Instance.Get(path));

                instance.name = "Option" + spec.Type.FromUnderscoreToCamelCase();

                instance.transform.SetParent(parent, false);
                instance.transform.localScale = Vector3.one * size;

                DoctorOption option = instance.GetComponent<DoctorOption>();

                AspectRatioFitter aspectRatioFitter = option.GetComponent<AspectRatioFitter>();
                aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
                aspectRatioFitter.aspectRatio = 1f;
                LayoutElement layoutElement = option.GetComponent<LayoutElement>();
                Object.Destroy(layoutElement);

                DoctorProperty doctorProperty = DoctorPropertyFactory.Create(spec, true);
                doctorProperty.transform.SetParent(option.GetComponentInChildren<Button>().transform);
                doctorProperty.Transform.anchoredPosition = position;
                doctorProperty.transform.localScale = Vector3.one * size * scale;

                return option;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Destroys all options when the panel is hidden, so the next Setup starts from an empty
        /// list.
        /// </summary>
        private void OnDisable()
        {
            this.Clear();
        }

        public void Setup(Attribute attribute, SpecificationSelection selection)
        {
            // The option container is looked up by name on every Setup call and is not cached.
            RectTransform options = GetComponentInAnchestorsByName<RectTransform>(this, "panel_Options");
            DoctorOption instance;

            // Takes at most the first two selection entries. A selection of 5 yields indices 0 and
            // 1, and an empty selection yields none.
            for (int i = 0; i < Mathf.Min(selection.Count, 2); i++)
            {
                instance = OptionFactory.Create(options, selection[i]);
                instance.Setup(selection[i]);
                this.options.Add(instance);
            }

            // A non-null attribute always becomes the last option, after the specification
            // options.
            if (attribute != null)
            { 
            instance = OptionFactory.Create(options, attribute);
            instance.Setup(attribute);
            this.options.Add(instance);
            }

            // Side padding depends on the option count. With 1 option it is 200 on each side, with
            // 2 it is 90, and with 3 (or any other count) it stays 8.
            float value = 8;

            if (this.options.Count == 1)
            {
                value = 200;
            }
            else if (this.options.Count == 2)
            {
                value = 90;
            }

            HorizontalLayoutGroup layoutGroup = options.GetComponent<HorizontalLayoutGroup>();
            RectOffset padding = layoutGroup.padding;
            padding.left = (int)value;
            padding.right = (int)value;
            layoutGroup.padding = padding;

            // Requires at least one option to exist. First throws on an empty list, which happens
            // with an empty selection and a null attribute.
            this.options.First().Select();
        }

        public void Clear()
        {
            foreach (DoctorOption option in this.options)
            {
                // Destroy is deferred to the end of the frame. The list is still emptied right
                // away, so later Setup calls do not see these options.
                Destroy(option.gameObject);
            }

            this.options.Clear();
        }

        /// <summary>
        /// Options created by Setup and owned by this panel until Clear destroys them.
        /// </summary>
        private List<DoctorOption> options = new List<DoctorOption>();
    }
}
