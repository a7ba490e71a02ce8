namespace PelnoLor.UI
{
    using PelnoLor.Exception;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Represents the button which leads to the medicine shop dialog.
    /// </summary>
    public class MedShopButton : UIItem
    {
        /// <summary>
        /// The represented item.
        /// </summary>
        private MedicineItem representedItem;

        /// <summary>
        /// Awake hook.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            var btn = this.GetComponent<Button>();
            if (btn == null)
            {
                throw new UIException("Unable to get Button component!");
            }

            this.GetComponent<Button>().onClick.AddListener(this.OnClick);
        }

        /// <summary>
        /// Attached to clicking of the button.
        /// </summary>
        private void OnClick()
        {
            if (this.representedItem == null)
            {
                throw new System.ArgumentException("MedShopButton has not been setup!");
            }

            var medShopDialog = DialogContainer.Instance.Get<MedShopDialog>();
            medShopDialog.SetTab(this.representedItem.MedicineData.Prototype);
            medShopDialog.Open();
        }

        /// <summary>
        /// Setup the button according to the item it represents.
        /// </summary>
        /// <param name="item">The corresponding item.</param>
        /// <exception cref="UIException">Unable to find PharmacyDialog</exception>
        public void Setup(MedicineItem item)
        {
            if (item == null)
            {
                throw new System.ArgumentNullException("item");
            }

            var pharmacyDialog = DialogContainer.Instance.Get<PharmacyDialog>().GetComponent<PharmacyDialog>();
            if (pharmacyDialog == null)
            {
                throw new UIException("Unable to find PharmacyDialog");
            }

            this.representedItem = item;
            this.GetComponentInAnchestorsByName<Image>("img_MedIcon").sprite = item.Icon.sprite;
            this.GetComponentInAnchestorsByName<RectTransform>("img_MedIcon").sizeDelta = new Vector2(item.Icon.sprite.rect.width, item.Icon.sprite.rect.height);
        }
    }
}
