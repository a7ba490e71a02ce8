/*
 * Lists the patients waiting in the lobby so they can be transferred, and shows the transfer
 * cooldown. The list is rebuilt each time the dialog opens. While open, Update shows the remaining
 * cooldown every frame; once the cooldown is over it switches to the instant label and rebuilds
 * the list once. Passing reset to SetItems clears the free state so the countdown resumes.
 */
using PelnoLor.Language;

using NonPlayerCharacter;

using UnityEngine;

using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class TransferPatientsDialog : Dialog
    {

        /// <summary>
        /// Static, so the item prefab is loaded once for all instances.
        /// </summary>
        private static GameObject itemPrefab;

        private VerticalList items;

        /// <summary>
        /// True once the cooldown has expired; it stops Update from polling and rebuilding again.
        /// </summary>
        private bool isForFree;

        private Text remaining;

        protected override void InitializeCustom()

        {

            if (itemPrefab == null)

            {

                itemPrefab = PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Items/panel_TransferItem");
            }

            if (items == null)

            {

                items = this.GetComponentInAnchestorsByName<VerticalList>("panel_ListContainer");
            }

            if (remaining == null)

            {

                remaining = this.GetComponentInAnchestorsByName<Text>("txt_RefreshTime");
            }

            Opened += Setup;
        }

        private void Update()

        {

            if (!isForFree && IsOpen)

            {

                if (GameController.Instance.Player.TransferCooldownIsOver)

                {

                    isForFree = true;

                    remaining.text = LanguageLoader.Instance.GetTranslation("txt_Instant");

                    // The list is rebuilt when the transfer becomes free.
                    SetItems();
                }

                else

                {

                    remaining.text = GameController.Instance.Player.TransferCooldownRemaining.ToGameTime();
                }
            }
        }

        private void Clear()

        {

            items.Clear();
        }

        public void Setup(Dialog trigger)

        {

            // Opened is raised for other dialogs too, so only this dialog's opening builds the
            // list.
            if (trigger != this) return;

            SetItems();
        }

        public void SetItems(bool reset = false)

        {

            Clear();

            if (reset) isForFree = false;

            foreach (Patient p in NPCController.Instance.GetPatientsInLobby())

            {

                // Null entries from the lobby list are skipped.
                if (p == null)

                {

                    continue;
                }

                TransferItem item = Instantiate(itemPrefab).GetComponent<TransferItem>();

                item.Setup(p);

                items.Add(item);
            }

            // The empty-lobby text is shown only when no item was added.
            this.GetComponentInAnchestorsByName<Text>("txt_Empty").gameObject.SetActive(items.Count == 0);
        }
    }
}
