namespace PelnoLor.UI
{
    using PelnoLor.Language;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Represents the Medicine Shelf in the dialog.
    /// </summary>
    public class MedShelf : UIItem
    {
        /// <summary>
        /// Gets or sets the instantiated Machine Object.
        /// </summary>
        public GameObject Machine { get; private set; }

        /// <summary>
        /// Gets or sets the index of the slot.
        /// </summary>
        public int slotIndex { get; private set; }

        private Vector3 lastPosition;

        /// <summary>
        /// Workaround to load prefab in Awake.
        /// </summary>
        private void InstantiateMachine()
        {
            Machine = Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Pharmacy/Machine/PharmaMachine"));
            Machine.name = Machine.name.Replace("(Clone)", string.Empty);
            Machine.transform.SetParent(this.gameObject.transform, false);
            Machine.transform.SetAsLastSibling();
            Machine.SetActive(false);
        }

        protected override void Awake()
        {
            base.Awake();

            this.InstantiateMachine();
        }

        /// <summary>
        /// Sets the locked state for this component.
        /// </summary>
        /// <param name="isLocked">Whether it is locked or not.</param>
        /// <param name="unlockedAt">The level needed for unlocking.</param>
        public void SetLocked(bool isLocked, int unlockedAt = 0)
        {
            this.GetComponentInAnchestorsByName<RectTransform>("panel_Locked").gameObject.SetActive(isLocked);
            this.GetComponentInAnchestorsByName<RectTransform>("panel_Locked").transform.SetAsLastSibling();
            this.GetComponentInAnchestorsByName<Text>("txt_UnlockAt").text = string.Format(LanguageLoader.Instance.GetTranslation("message_ItemIsLocked"), unlockedAt);
        }

        /// <summary>
        /// Shows the machine.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="index">The index.</param>
        public void ShowMachine(GameObject slot, int index)
        {
            this.slotIndex = index;
            this.SetPosition(slot);

            if (this.Machine != null)
            {
                this.Machine.SetActive(true);
                this.Machine.GetComponent<Pharmachine>().Appear();
            }

            foreach (Pharmachine pharmacine in this.gameObject.transform.parent.GetComponentsInChildren<Pharmachine>(true))
            {
                if (pharmacine == this.Machine.GetComponent<Pharmachine>())
                {
                    continue;
                }

                pharmacine.gameObject.transform.parent.GetComponentInParent<MedShelf>().HideMachine();
            }
        }

        /// <summary>
        /// Hides the machine.
        /// </summary>
        public void HideMachine()
        {
            if (this.Machine != null)
            {
                this.Machine.SetActive(false);
                this.Machine.GetComponent<Pharmachine>().Disappear();
            }
        }

        /// <summary>
        /// Moves the machine.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="index">The index.</param>
        public void MoveMachine(Vector3 position, int index)
        {
            this.slotIndex = index;
            this.lastPosition = position;
            if (this.Machine != null)
            {
                this.Machine.SetActive(true);
                this.Machine.GetComponent<Pharmachine>().Move();
            }
        }

        /// <summary>
        /// Sets the machine position.
        /// </summary>
        public void SetPosition()
        {
            if (this.Machine == null)
            {
                return;
            }

            this.Machine.transform.SetParent(this.gameObject.transform, false);
            this.Machine.transform.position = new Vector3(this.lastPosition.x, this.Machine.transform.position.y, this.Machine.transform.position.z);
            this.Machine.transform.SetAsLastSibling();
            this.Machine.GetComponent<Pharmachine>().Work();
        }

        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="slot">The slot.</param>
        public void SetPosition(GameObject slot)
        {
            if (this.Machine == null)
            {
                return;
            }

            if (this.lastPosition == this.Machine.transform.position)
            {
                return;
            }

            this.lastPosition = slot.transform.position;
            this.Machine.transform.SetParent(slot.transform, false);
            this.Machine.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Creates the production slot.
        /// </summary>
        /// <param name="prefab">The prefab.</param>
        /// <returns>The ProdSlot.</returns>
        public ProdSlot CreateProductionSlot(GameObject prefab)
        {
            GameObject item = Instantiate(prefab);
            item.transform.SetParent(this.transform, false);
            item.transform.SetAsLastSibling();
            return item.GetComponent<ProdSlot>();
        }
    }
}
