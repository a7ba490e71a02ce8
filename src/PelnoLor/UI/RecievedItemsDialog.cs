/*
 * Lists received doctors, currencies and medicines as items in a panel and clears them when the
 * dialog closes. Setup creates one item for each non-null entry of each array through
 * RecievedItem.Factory and parents it to panel_RecievedItems. Calling Setup again without closing
 * adds to the existing items. The Ok button closes the dialog, and the static Closed handler then
 * destroys every child of this dialog's panel.
 */
using UnityEngine;
using System;
using System.Linq;
using PelnoLor.Medicine;
using PelnoLor.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelnoLor.UI
{
    using UnityEngine.UI;

	public class RecievedItemsDialog : Dialog
	{
		#region Constructor
		
		public RecievedItemsDialog() : base() { }
		
		#endregion
		#region UI Methods

        protected override void InitializeCustom()
        {
            transform.GetComponentInAnchestorsByName<Button>("btn_Ok").onClick.AddListener(OnOk);

            #pragma warning disable CS0067
            Dialog.Closed += OnDialogClosed;
            #pragma warning restore CS0067
        }
		
		#endregion
		#region Methods

        public void Setup(NonPlayerCharacter.DoctorData[] doctors = null, Price[] prices = null, MedicineData[] medicines = null)
        {
            var itemsContainer = transform.GetComponentInAnchestorsByName<RectTransform>("panel_RecievedItems");

            // Throws before any item is created if the panel can't be found.
            if (itemsContainer == null)
                throw new ArgumentException("Unable to find items container panel!");
            
            if (doctors != null)
                foreach (var d in doctors.Where(d => d != null))
                    RecievedItem.Factory.Create(d).transform.SetParent(itemsContainer, false);

            if (prices != null)
                foreach (var p in prices.Where(p => p != null))
                    RecievedItem.Factory.Create(p).transform.SetParent(itemsContainer, false);
            
            if (medicines != null)
                foreach (var m in medicines.Where(m => m != null))
                    RecievedItem.Factory.Create(m).transform.SetParent(itemsContainer, false);
        }

        private void OnOk()
        {
            Close();
        }

        private void OnDialogClosed(Dialog d)
        {
            // Closed fires for every dialog; only this dialog's close clears its items.
            if (d != this)
                return;

            var itemsContainer = transform.GetComponentInAnchestorsByName<RectTransform>("panel_RecievedItems");

            if (itemsContainer == null)
                return;

            for (var i = 0; i < itemsContainer.childCount; i++)
                Destroy(itemsContainer.GetChild(i).gameObject);
        }
		
		#endregion
	} // End of class.
	
} // End of namespace.
