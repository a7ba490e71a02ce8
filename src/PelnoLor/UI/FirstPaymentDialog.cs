/*
 * Runs the first-payment offer dialog: a shine image turns every frame, a details overlay fades in
 * or out as taps on the doctor panel toggle a flag, and sparkles are spawned when the dialog opens
 * and destroyed when it closes. The shop button closes this dialog before opening the shop dialog.
 */
using PelnoLor.Language;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	public class FirstPaymentDialog : Dialog
	{
		/// <summary>
		/// Subclass <c>ShineRotation</c> rotates the shine behind the firstpayment gift.
		/// </summary>
		private class ShineRotation
		{
			private Transform toRotate;
			const float speed = -0.4f;

			public ShineRotation(Transform toRotate)
			{
				this.toRotate = toRotate;
			}

			public void Rotate()
			{
				// Turns by a fixed step per call with no frame-time scaling, so the spin speed
				// follows the frame rate.
				toRotate.Rotate(0f, 0f, speed);
			}
		}

		/// <summary>
		/// Static, so the toggle is shared by all instances and kept between openings.
		/// </summary>
		private static bool detailedView = false;

		private CanvasGroup detailView;
		private ShineRotation shine;

		public bool IsInDetailedView
		{
			get
			{
				return detailedView;
			}
		}

		protected override void InitializeCustom()
		{
			gameObject.SetActive(false);
			this.GetComponentInAnchestorsByName<Button>("panel_DoctorInfo").onClick.AddListener(OpenOrCloseDetails);
			detailView = this.GetComponentInAnchestorsByName<CanvasGroup>("panel_DetailsOverlay");
			this.GetComponentInAnchestorsByName<Button>("btn_Shop").onClick.AddListener(OpenShop);
			shine = new ShineRotation(this.GetComponentInAnchestorsByName<RectTransform>("img_Corona"));


			Opened += (pDialog) => {
				if (pDialog != this) return;
				CreateSparkles();
			};

			Closed += (pDialog) => {
				if (pDialog != this) return;
				DestroySparkles();
			};
		}

		private void OpenOrCloseDetails()
		{
			detailedView = !detailedView;
		}

		private void OpenShop()
		{
			Close();
			DialogContainer.Instance.Get<ShopDialog>().Open();
		}

		private DoctorData RecieveFirstPaymentItem()
		{
			// Builds female doctor data and upgrades each of its attributes once before returning
			// it.
			var firstGoItem = NPCFactory.CreateDoctorData(NPCGenders.Female, "OfficeLady_1", false);
			foreach (Attribute current in firstGoItem.Attributes)
			{
				current.Upgrade();
			}
			return firstGoItem;
		}


		private void Update()
		{
			shine.Rotate();

			// Alpha moves 0.2 per frame toward the flag's target, so a full fade from 0 to 1 takes
			// about five frames.
			if (detailedView && detailView.alpha != 1f)
			{
				detailView.alpha += 0.2f;
			}
			else if (!detailedView && detailView.alpha != 0f)
			{
				detailView.alpha -= 0.2f;
			}
		}

		private void CreateSparkles()
		{
			for (int i = 0; i < 6; i++)
			{
				SparkleItem.Create(this.GetComponentInAnchestorsByName<RectTransform>("panel_Sparkles"), true, true, Random.Range(3, 6));
			}
		}

		private void DestroySparkles()
		{
			// Removes every SparkleItem found under this dialog, which includes those made by
			// CreateSparkles.
			foreach (var item in GetComponentsInChildren<SparkleItem>())
			{
				Object.Destroy(item.gameObject);
			}
		}
	}
}
