/*
 * Displays one received item: a currency price, a medicine or a doctor. The nested Factory
 * instantiates the small prefab for prices and medicines and the wide prefab for doctors, then
 * calls the matching private Setup. Awake switches off raycasting on every child image so the item
 * does not block clicks. Each Setup only activates or fills the child elements its kind needs.
 */
using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Medicine;
using PelnoLor.Prototype;
using PelnoLor;

namespace PelnoLor.UI
{
    public class RecievedItem : UIItem
    {
        public static class Factory
        {
            private static string smallItemPath = "Prefabs/UI/Dialogs/RecievedItems/panel_RecievedItemSmall";
            private static string wideItemPath = "Prefabs/UI/Dialogs/RecievedItems/panel_RecievedItemWide";
            public static RecievedItem Create(Price price)
            {
                // Instantiate runs Awake before Setup, so the raycast switch-off happens first.
                GameObject select = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get(smallItemPath));
                RecievedItem item = select.GetComponent<RecievedItem>();
                item.Setup(price);
                return item;
            }
            public static RecievedItem Create(MedicineData medicine)
            {
                 GameObject select = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get(smallItemPath));
                 RecievedItem item = select.GetComponent<RecievedItem>();
                 item.Setup(medicine);
                 return item;
            }            
            public static RecievedItem Create(NonPlayerCharacter.DoctorData doctor)
            {
                GameObject select = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get(wideItemPath));
                RecievedItem item = select.GetComponent<RecievedItem>();
                item.Setup(doctor);
                return item;
            }
        }
        protected override void Awake()
        {
            // Passing true includes inactive children, so panels that Setup activates later also
            // stay non-raycast.
            Image[] images = GetComponentsInChildren<Image>(true);
            foreach (Image image in images)
            {
                image.raycastTarget = false;
            }
        }

        private void Setup(MedicineData medicine)
        {
            this.GetComponentInAnchestorsByName<RectTransform>("panel_Medicine").gameObject.SetActive(true);
            Image img_Medicine = this.GetComponentInAnchestorsByName<Image>("img_Medicine");
            img_Medicine.sprite = SpriteResources.Instance.GetMedicine(medicine.Prototype.Id);
            // Sizes the image to the sprite's native pixel rectangle.
            img_Medicine.GetComponent<RectTransform>().sizeDelta = new Vector2(img_Medicine.sprite.rect.width, img_Medicine.sprite.rect.height);
            // Any quality that is not the best swaps the panel background for the "available"
            // variant.
            if(!medicine.Quality.IsBest)this.GetComponentInAnchestorsByName<Image>("panel_Medicine").sprite = SpriteResources.Instance.Get(Sprites.MedicineBackgroundAvailable);
            Image img_Quality =  this.GetComponentInAnchestorsByName<Image>("img_Quality");
            img_Quality.gameObject.SetActive(medicine.Quality.Value != 0);
            // Quality 0 hides the badge. Value 1 maps to MedicineQualityBronze and each higher
            // value to the following Sprites entry, so this relies on the enum order.
            if(medicine.Quality.Value != 0)this.GetComponentInAnchestorsByName<Image>("img_Quality").sprite = SpriteResources.Instance.Get(Sprites.MedicineQualityBronze + (medicine.Quality.Value - 1));
            SetAmount(medicine.Amount);
        }
        private void Setup(NonPlayerCharacter.DoctorData doctor)
        {
            this.GetComponentInAnchestorsByName<Text>("txt_Name").text = "Dr."+doctor.Name;
            this.GetComponentInAnchestorsByName<Image>("img_DoctorPortrait").sprite = SpriteResources.Instance.GetAvatar(doctor);
            RectTransform panel = this.GetComponentInAnchestorsByName<RectTransform>("panel_Attributes");
            foreach (var attribute in doctor.Attributes)
            {
                // Creates one property widget per doctor attribute, parented under
                // panel_Attributes.
                DoctorPropertyFactory.Create(attribute, true).transform.SetParent(panel);
            }
        }

        private void Setup(Price price)
        {
            this.GetComponentInAnchestorsByName<RectTransform>("img_Currency").gameObject.SetActive(true);
            this.GetComponentInAnchestorsByName<Image>("img_Currency").sprite = SpriteResources.Instance.Get(price.Currency.ToString());
            SetAmount(price.Value);
        }
        private void SetAmount(float amount){
            // The amount is always shown through the ToCurrency formatting, whether it is a price
            // or a medicine count.
            this.GetComponentInAnchestorsByName<Text>("txt_Amount").text = amount.ToCurrency();
        }
    }
}
