/*
 * Inventory row for one room id. Setup shows the room icon, the stored medicine count and three
 * medicine slots built from a prefab, then SetLocked toggles the lock images and greys everything
 * out when the room is locked. Room icon sprites are cached in a static dictionary shared by all
 * rows.
 */
#region

using System.Collections.Generic;
using System.Linq;
using PelnoLor.Medicine;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace PelnoLor.UI
{
    public class InventoryItem : UIItem
    {
        private readonly List<MedicineItem> medicines = new List<MedicineItem>();
        private Room data;
        private Image roomIcon;
        /// <summary>
        /// Keyed by room id; each icon is loaded by path once and then reused by later rows.
        /// </summary>
        private static readonly Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();


        protected override void Awake()
        {
            roomIcon = GetComponentInAnchestorsByName<Image>("img_RoomIcon");
        }


        public void Setup(string id, bool locked)
        {
            Sprite roomSprite;
            if (icons.TryGetValue(id, out roomSprite) == false)
            {
                roomSprite = SpriteResources.Instance.GetFromPath("Art/RoomIcons/icon_" + id);
                icons.Add(id, roomSprite);
            }

            roomIcon.sprite = roomSprite;
            
            GetComponentInAnchestorsByName<Text>("txt_ItemAmount").text =
                Medicines.Instance.CountStored(id).ToString();


            for (int i = 0; i < 3; i++)
            {
                MedicineItem item = Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Inventory/item_InventoryMedicine"))
                    .GetComponent<MedicineItem>();
                // Passing false keeps the prefab's local layout instead of preserving its world
                // position under the layout group.
                item.transform.SetParent(GetComponentInAnchestorsByName<HorizontalLayoutGroup>("panel_ItemContainer").transform, false);
                // Each slot gets the room id and its index, 0, 1 or 2.
                item.SetupForInventory(id, i);
                medicines.Add(item);
            }

            SetLocked(locked);
        }


        private void SetLocked(bool locked)
        {
            foreach (var img in GetComponentsInAnchestors<Image>().Where(i => i.name.Equals("img_Locked")))
            {
                img.gameObject.SetActive(locked);
            }

            // Unlocked rows keep their current materials.
            if(!locked)
            {
                return;
            }

            roomIcon.material = SpriteResources.Instance.GetBlackAndWhiteShader();
            foreach (var medicine in medicines)
            {
                medicine.GetComponent<Image>().material = SpriteResources.Instance.GetBlackAndWhiteShader();
                // img_Locked is excluded so that the lock overlays are not greyed out.
                foreach(var img in medicine.GetComponentsInAnchestors<Image>().Where(i => !i.name.Equals("img_Locked")))
                {
                    img.material = SpriteResources.Instance.GetBlackAndWhiteShader();
                }
            }
        }
    }
}
