/*
 * Shows the medicine inventory as a list with one entry per treatment room group, the used and
 * total space, and an expand button that buys the next inventory upgrade. Opening refreshes the
 * list and space text and wiggles the expand button when the inventory is almost full. Expanding
 * asks for confirmation through the shared information dialog, and a confirmed purchase raises the
 * level and animates the capacity number. A static tooltip and a one-shot ForceUpgrade flag are
 * shared by all instances.
 */
using System.Collections;
using System.Linq;
using PelnoLor.Exception;
using PelnoLor.Language;
using PelnoLor.Medicine;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	public class InventoryDialog : Dialog
	{
		/// <summary>
		/// Created once and parented to the first instance that initializes, then moved last so it
		/// draws above the list.
		/// </summary>
		private static MedTooltip tooltip;
		public MedTooltip Tooltip
		{
			get
			{
				return tooltip;
			}
		}

		private int currentCount;

		private Coroutine buttonRoutine;
		private bool animateButton;

		private VerticalList items;

		private static bool forceUpgrade;
		public bool ForceUpgrade
		{
			get
			{
				// Reading the flag consumes it: a true value is returned once and the flag is
				// reset to false.
				if (forceUpgrade)
				{
					forceUpgrade = false;
					return true;
				}
				return forceUpgrade;
			}
			set
			{
				forceUpgrade = value;
			}
		}

		protected override void InitializeCustom()
		{
			items = this.GetComponentInAnchestor<VerticalList>();
			if (items == null)
			{
				throw new UIException("Unable to find VerticalList! " + this);
			}

			if (tooltip == null)
			{
				tooltip = Instantiate(PrefabResources.Instance.Get("Prefabs/UI/HUD/tooltip_MedInfo")).GetComponent<MedTooltip>();
				tooltip.transform.SetParent(transform, false);
				tooltip.transform.SetAsLastSibling();
			}

			gameObject.SetActive(false);

			this.GetComponentInAnchestorsByName<Button>("btn_InventoryExpand").onClick.AddListener(this.OnInventoryExpand);


			items.Clear();
			SetItems();


			Opened += (pThis)=> 
			{
				if (pThis != this)
				{
					return;
				}
				Setup();
				animateButton = GameController.Instance.Player.InventoryIsAlmostFull;
				if (animateButton)
				{
					RectTransform animation = this.GetComponentInAnchestorsByName<RectTransform>("btn_InventoryExpand");
					// The wiggle keeps running while the lambda reads animateButton as true.
					buttonRoutine = StartCoroutine(EffectFactory.WiggleWiggleWiggle(animation, () => animateButton));
				}
			};
		}

		public void Setup()
		{
			SetItems();

			int existingLevel = (int)GameController.Instance.Player.InventoryLevel;

			Upgrade currentLevelData = Prototypes.Instance.GetInventoryUpgradeForLevel(existingLevel);
			if (currentLevelData == null)
			{
				// Without data for the current level, the count, button state and space text are
				// left unchanged.
				return;
			}

			currentCount = Medicines.Instance.CollectedCount;
			// Set max
			SetButtonEnabled(!GameController.Instance.Player.InventoryIsAtMaximumLevel);
			SetSpace(currentCount, currentLevelData.Capacity);
		}

		private void OnDisable()
		{
			items.Clear();
			Tooltip.gameObject.SetActive(false);
		}

		private void SetItems()
		{
			items.Clear();
			var rooms = Prototypes.Instance.GetRoomGroupIdentifiers("treatment");
			foreach (var medicine in rooms.Distinct())
			{
				var room = Prototypes.Instance.GetCurrentlyBuildableRoom(medicine);
				var itemObj = Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Inventory/panel_ListItem")).GetComponent<InventoryItem>();
				// An entry is marked locked when its room unlocks above the player's level, e.g.
				// unlock level 5 at player level 3.
				itemObj.Setup(medicine, room.UnlockLevel > (int)GameController.Instance.Player.Level);
				items.Add(itemObj);
			}
		}

		private void SetButtonEnabled(bool enabled)
		{
			this.GetComponentInAnchestorsByName<Button>("btn_InventoryExpand").interactable = enabled;
		}

		private void SetSpace(int current, int max)
		{
			this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_InventoryAmount").SetLanguageId("txt_InventorySpace", current, max);
		}

		public void OnInventoryExpand()
		{
			// Never force
			ForceUpgrade = false;

			InformationDialog info = DialogContainer.Instance.Get<InformationDialog>();

			int existingLevel = (int)GameController.Instance.Player.InventoryLevel;

			Upgrade currentLevelData = Prototypes.Instance.GetInventoryUpgradeForLevel(existingLevel);
			Upgrade upgradedLevelData = Prototypes.Instance.GetInventoryUpgradeForLevel(existingLevel + 1);

			if (upgradedLevelData.Price.CanBeBought)
			{
				info.SetPrice(upgradedLevelData.Price);
				// The message shows the capacity gain, e.g. going from 50 to 70 slots shows 20.
				info.SetMessage("message_expandInventory", (upgradedLevelData.Capacity - currentLevelData.Capacity));
				info.SetAction(OnSubmit);
				info.Open();
			}
			else
			{
				// When the upgrade cannot be bought, the not-enough dialog offers the shop
				// instead.
				info.SetNotEnough(upgradedLevelData.Price);
			}
		}

		protected override void OnFinishedOpenAnimation()
		{
			base.OnFinishedOpenAnimation();
			// Forced expansion waits for the open animation to finish, and reading the flag resets
			// it.
			if (ForceUpgrade)
			{
				OnInventoryExpand();
			}
		}

		private void OnSubmit()
		{
			// Both levels' data are read before the level is raised; the purchase reason carries
			// the new level.
			Upgrade oldPrice = Prototypes.Instance.GetInventoryUpgradeForLevel((int)GameController.Instance.Player.InventoryLevel);

			Upgrade price = Prototypes.Instance.GetInventoryUpgradeForLevel((int)GameController.Instance.Player.InventoryLevel + 1);
			GameController.Instance.Player.InventoryLevel++;
			price.Price.Buy("BoughtInventoryUpgrade(" + GameController.Instance.Player.InventoryLevel + ")");

			StartCoroutine(PlayInventoryAnimation(oldPrice.Capacity, price.Capacity));
		}

		public void OnClickedItem(MedicineItem item)
		{
			Tooltip.Setup(item);
		}

		private IEnumerator PlayInventoryAnimation(int oldAmount, int newAmount)
		{
			RectTransform toAnimate = this.GetComponentInAnchestorsByName<RectTransform>("txt_InventoryAmount");


			toAnimate.localScale = Vector3.zero;
			
			yield return new WaitForSeconds(0.1f);


			float timer = 0f;
			while (timer <= 0.5f)
			{
				timer += Time.deltaTime;
				// Lerp clamps t, so the shown capacity counts from old to new with truncation,
				// e.g. 50 to 70 shows 60 halfway; the back ease lets the scale overshoot 1 before
				// settling.
				SetSpace(currentCount, (int)Mathf.Lerp(oldAmount, newAmount, timer / 0.5f));
				toAnimate.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, Easings.EaseOut(timer / 0.5f, EasingTypes.Back, 2f, 0.3f));
				yield return null;
			}
			// Exact final values are set after the loop ends.
			SetSpace(currentCount, newAmount);

			toAnimate.localScale = Vector3.one;
		}
	}
}
