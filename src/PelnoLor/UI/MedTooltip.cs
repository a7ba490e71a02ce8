/*
 * Shows a tooltip above the inventory item last passed to Setup, filling in its name, effect, lock
 * state and the matching action button. Setup toggles: calling it again with the same item hides
 * the tooltip, and Disable forgets the item so a later Setup opens it again. The shop and remove
 * buttons hand the current item to other dialogs and then hide the tooltip. Scrolling the
 * inventory hides it too.
 */
using System;
using PelnoLor.Language;
using PelnoLor.Medicine;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class MedTooltip : UIItem
    {
        private MedicineItem currentItem;
        private MedicineData data;

        protected override void Awake()
        {
            base.Awake();

            this.GetComponentInAnchestorsByName<Button>("btn_MedShopButton").onClick.AddListener(OnClickedShopButton);
            this.GetComponentInAnchestorsByName<Button>("btn_MedRemove").onClick.AddListener(OnClickedRemoveButton);
            // Any scroll hides the tooltip, since its position was computed for the item's old
            // place.
            DialogContainer.Instance.Get<InventoryDialog>().GetComponentInAnchestor<Scrollbar>().onValueChanged.AddListener((float value) => this.Disable());
        }

        public void Setup(MedicineItem item)
        {
            // A second Setup on the item already shown closes the tooltip instead of refreshing
            // it.
            if (this.currentItem != null && this.currentItem.Equals(item))
            {
                this.Disable();
                return;
            }

            // set data
            this.currentItem = item;
            this.gameObject.SetActive(true);
            this.data = item.MedicineData;

            this.SetInformation();
            SetLockedState();
            this.SetPosition(this.currentItem.Transform);
            // The stored count for this medicine's room and quality decides whether the remove
            // button is greyed out.
            this.SetButtonActive(item.Quality, Medicines.Instance.CountStored(item.MedicineData.Prototype.Room, item.Quality));
        }

        private void SetInformation()
        {
            this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_MedName").SetLanguageId(this.data.Prototype.Id);
            var timeLeftIncreased = data.Quality.BonusTimeFactor.ToGameTimeShortened();

            //best quality, therefore 100% bonus time
            if (data.Quality.IsBest == true)
            {
                // Best quality replaces the shortened bonus time, so the text reads "-100%".
                timeLeftIncreased = "100%";
            }

            this.GetComponentInAnchestorsByName<Text>("txt_MedEffect").text = string.Format("-{0}", timeLeftIncreased);
            this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_Locked").SetLanguageId("txt_released_at", Prototypes.Instance.GetCurrentlyBuildableRoom(this.currentItem.MedicineData.Prototype.Room).UnlockLevel);
        }

        private void SetLockedState()
        {
            // Locked while the room currently buildable for this medicine needs a higher player
            // level; the info and locked panels are swapped to match.
            bool isLocked = Prototypes.Instance.GetCurrentlyBuildableRoom(this.currentItem.MedicineData.Prototype.Room).UnlockLevel > GameController.Instance.Player.Level;

            this.GetComponentInAnchestorsByName<RectTransform>("panel_Infos").gameObject.SetActive(!isLocked);
            this.GetComponentInAnchestorsByName<RectTransform>("panel_Locked").gameObject.SetActive(isLocked);
        }

        private void SetPosition(RectTransform item)
        {
            // set position
            CanvasScaler scaler = this.GetComponentInPredecessors<CanvasScaler>();
            // Example: a tooltip 200 high over an item 100 high gives y = 150 - 18 = 132 reference
            // units. With a 1080-pixel screen and reference height 540, the factor 2 lifts it 264
            // units above the item's centre. Horizontally it follows the item's parent, while the
            // pointer moves to the item itself.
            float scalingFactor = Screen.height / scaler.referenceResolution.y;
            float y = ((item.rect.height + this.Transform.rect.height) * 0.5f) - 18;
            Vector3 vec = new Vector3(item.parent.position.x, item.position.y + (y * scalingFactor), 0.0f);
            this.transform.position = vec;

            // set position of pointer image
            Transform pointer = this.GetComponentInAnchestorsByName<Image>("img_Pointer").transform;
            pointer.position = new Vector3(item.position.x, pointer.position.y, 0f);

            // Applies the new positions to the canvas layout immediately.
            Canvas.ForceUpdateCanvases();
        }

        private void SetButtonActive(int quality, int amount)
        {
            // Quality 2 shows the shop button in place of the remove button.
            this.GetComponentInAnchestorsByName<Button>("btn_MedShopButton").gameObject.SetActive(quality == 2);
            this.GetComponentInAnchestorsByName<Button>("btn_MedRemove").gameObject.SetActive(quality != 2);
            Material grayscale = Resources.Load("Materials/UIBlackWhite") as Material;

            // With nothing stored, the remove button uses the grayscale material, and
            // OnClickedRemoveButton repeats the same count check and ignores the click.
            if (quality != 2 && amount == 0)
            {
                this.GetComponentInAnchestorsByName<Image>("btn_MedRemove").material = grayscale;
            }
            else
            {
                this.GetComponentInAnchestorsByName<Image>("btn_MedRemove").material = null;
            }
        }

        private void OnClickedShopButton()
        {
            MedShopDialog dialog = DialogContainer.Instance.Get<MedShopDialog>();
            dialog.SetTab(this.currentItem.MedicineData.Prototype);

            dialog.Open();

            this.Disable();
            // The inventory dialog is closed along with the tooltip once the shop has been opened
            // on this medicine's tab.
            DialogContainer.Instance.Get<InventoryDialog>().Close();
        }

        public void Disable()
        {
            this.currentItem = null;
            this.gameObject.SetActive(false);
        }

        private void OnClickedRemoveButton()
        {
            if (Medicines.Instance.CountStored(this.currentItem.MedicineData.Prototype.Room, this.currentItem.Quality) == 0)
            {
                return;
            }

            RemoveFromInventoryDialog dialog = DialogContainer.Instance.Get<RemoveFromInventoryDialog>();
            dialog.Setup(this.currentItem);
            dialog.Open();

            this.Disable();
        }
    }
}
