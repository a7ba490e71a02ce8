/*
 * Dialog that lists buildable rooms in three tabs. Each time it opens, it subscribes SetItems to
 * tab changes, marks the tabs that hold new rooms and fills the active tab. SetItems sorts the
 * tab's rooms into a queue, and the CreateItems coroutine builds them across several frames. After
 * the last item it scrolls to the top or to a requested room and enables the item buttons. Close
 * removes item listeners and the tab subscription, switches off build mode unless a room was
 * picked, and clears the new-content hint.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using PelnoLor.Exception;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using PelnoLor.Hospital.UI;
using PelnoLor.Prototype;
using Room = PelnoLor.Prototype.Room;

using Tutorial;

using static UnityEngine.ComponentExtensions;

namespace PelnoLor.UI {
	public class BuildRoomsDialog : Dialog {
		/// <summary>
		/// Maps a room type key to its tab button name. RefreshTabs uses it to toggle the
		/// new-content badge on each tab.
		/// </summary>
		private static readonly Dictionary<string, string> RoomTypeToTabType = new Dictionary<string, string>() {
			{ "treatment", "btn_Tab1" },
			{ "pharmacy", "btn_Tab2" },
			{ "general", "btn_Tab3" }
		};

		/// <summary>
		/// Cast to int, these values serve as the tab index and as the index into Room.Types.
		/// </summary>
		public enum Tabs : int {
			Treatment,
			Pharmacy,
			Other
		}

		public GameObject ItemPrefab;

		private TabBar tabs;
		private VerticalList items;

		/// <summary>
		/// Id of a room to snap to after the items are built. It is set by SetTab.
		/// </summary>
		private string toShow = "";

		/// <summary>
		/// Reset to false on each open and read by Close to decide whether build mode stays on.
		/// </summary>
		public static bool PressedItem { get; set; }

		private readonly Queue<Room> roomsToShow = new Queue<Room>();
		private readonly List<BuildRoomItem> createdItems = new List<BuildRoomItem>();

		/// <summary>
		/// Per room id, how many rooms of that group are already built. SetItems fills it, and the
		/// sort and item creation read it.
		/// </summary>
		private Dictionary<string, int> counters = new Dictionary<string, int>();

		protected override void InitializeCustom() {
			tabs = GetComponentInAnchestor<TabBar>(this);
			if(tabs == null) {
				throw new UIException("Unable to find TabBar! " + this);
			}

			items = GetComponentInAnchestor<VerticalList>(this);
			if(items == null) {
				throw new UIException("Unable to find VerticalList! " + this);
			}

			gameObject.SetActive(false);

			// Runs for every dialog that opens, so other dialogs are ignored. Close removes the
			// SetItems subscription added here, keeping one subscription per open.
			Dialog.Opened += trigger => {
				if(trigger != this) return;

				tabs.OnIndexChanged += SetItems;

				RefreshTabs();

				SetItems(tabs.ActiveIndex);

				PressedItem = false;
			};
		}

		private void RefreshTabs() {
			foreach(KeyValuePair<string, string> p in RoomTypeToTabType) {
				bool containsNew = false;

				foreach(string entry in Prototypes.Instance.GetRoomGroupIdentifiers(p.Key)) {
					Room r = Prototypes.Instance.Get<Room>(entry);
					// A room counts as new when it is unlocked by level and tutorial and none of
					// it is built yet.
					if(r.UnlockLevel <= (int)GameController.Instance.Player.Level && TutorialChecker.UnlockedByTutorial(r) && HospitalController.Instance.Active.Data.Count(entry) == 0) {
						containsNew = true;
					}
				}

				GetComponentInAnchestorsByName<RectTransform>(GetComponentInAnchestorsByName<Tab>(tabs, p.Value), "panel_NewContent").gameObject.SetActive(containsNew);
			}
		}

		public void SetTab(Tabs tab, string toShow = "") {
			tabs.SetIndex((int)tab);

			SetItems((int)tab);

			this.toShow = toShow;
		}

		private void SetItems(int listIndex) {
			items.Clear();

			// An index of -1 means no tab is selected, so the list stays empty.
			if(listIndex == -1) {
				return;
			}

			HospitalData h = HospitalController.Instance.Active.Data;
			createdItems.Clear();
			roomsToShow.Clear();

			List<Room> everything = new List<Room>();

			string[] typeIds = Prototypes.Instance.GetRoomGroupIdentifiers(Room.Types[listIndex]);
			foreach(string def in typeIds) {
				int count = h.Count(def);

				// Picks the group's room prototype using the number already built.
				Room r = Prototypes.Instance.GetCurrentlyBuildableRoom(def, count);

				// Removing first lets a repeated id overwrite its count instead of throwing on a
				// duplicate key.
				if(counters.ContainsKey(r.Id)) counters.Remove(r.Id);
				counters.Add(r.Id, count);

				everything.Add(r);
			}

			int playerLevel = (int)GameController.Instance.Player.Level;

			// Six passes fill the queue in display order: unlocked soft-currency rooms, then
			// unlocked hard-currency rooms, both sorted by price. Next come locked soft-currency
			// rooms, then locked hard-currency rooms, both sorted by unlock level. Last come
			// soft-currency rooms at maximum, then hard-currency rooms at maximum, sorted by price
			// regardless of level.
			IEnumerable<Room> tmp;
			tmp = everything.Where(r => r.Price.Currency.Equals(Currencies.SoftCurrency) && r.UnlockLevel <= playerLevel && !Prototypes.Instance.ReachedMaximumRoomCount(r.Id, counters[r.Id])).OrderBy(r => r.Price);
			foreach(Room r in tmp) {
				roomsToShow.Enqueue(r);
			}

			tmp = everything.Where(r => r.Price.Currency.Equals(Currencies.HardCurrency) && r.UnlockLevel <= playerLevel && !Prototypes.Instance.ReachedMaximumRoomCount(r.Id, counters[r.Id])).OrderBy(r => r.Price);
			foreach(Room r in tmp) {
				roomsToShow.Enqueue(r);
			}

			tmp = everything.Where(r => r.Price.Currency.Equals(Currencies.SoftCurrency) && r.UnlockLevel > playerLevel && !Prototypes.Instance.ReachedMaximumRoomCount(r.Id, counters[r.Id])).OrderBy(r => r.UnlockLevel);
			foreach(Room r in tmp) {
				roomsToShow.Enqueue(r);
			}

			tmp = everything.Where(r => r.Price.Currency.Equals(Currencies.HardCurrency) && r.UnlockLevel > playerLevel && !Prototypes.Instance.ReachedMaximumRoomCount(r.Id, counters[r.Id])).OrderBy(r => r.UnlockLevel);
			foreach(Room r in tmp) {
				roomsToShow.Enqueue(r);
			}

			tmp = everything.Where(r => r.Price.Currency.Equals(Currencies.SoftCurrency) && Prototypes.Instance.ReachedMaximumRoomCount(r.Id, counters[r.Id])).OrderBy(r => r.Price);
			foreach(Room r in tmp) {
				roomsToShow.Enqueue(r);
			}

			tmp = everything.Where(r => r.Price.Currency.Equals(Currencies.HardCurrency) && Prototypes.Instance.ReachedMaximumRoomCount(r.Id, counters[r.Id])).OrderBy(r => r.Price);
			foreach(Room r in tmp) {
				roomsToShow.Enqueue(r);
			}

			// Items are built only while the dialog is active or the tutorial is running.
			if(isActiveAndEnabled || Tutorial.Controller.Instance.IsActive) StartCoroutine(CreateItems());
		}

		private IEnumerator CreateItems() {
			BuildRoomItem scrollTo = null;

			int remaining = roomsToShow.Count;

			while(roomsToShow.Count > 0) {
				// The bound is recomputed as the queue shrinks, so 8 queued rooms are built as 4,
				// 2, 1 and 1 per frame.
				for(int i = 0; i < Mathf.Min(5, roomsToShow.Count); i++) {
					Room entry = roomsToShow.Dequeue();

					BuildRoomItem item = Object.Instantiate(ItemPrefab).GetComponent<BuildRoomItem>();
					item.Setup(entry, Prototypes.Instance.ReachedMaximumRoomCount(entry.Id, counters[entry.Id]));

					// Shows the new-content badge when none are built, the level is reached and
					// the tutorial has unlocked the room.
					GetComponentInAnchestorsByName<RectTransform>(item, "panel_NewContent").gameObject.SetActive(counters[entry.Id] == 0 && entry.UnlockLevel <= (int)GameController.Instance.Player.Level && TutorialChecker.UnlockedByTutorial(entry));

					if(entry.Id.Equals(toShow)) {
						scrollTo = item;
					}

					createdItems.Add(item);
					items.Add(item);
				}

				yield return null;
			}

			foreach(ScrollRect r in GetComponentsInAnchestors<ScrollRect>(this)) {
				// Moves every scroll view to the top-left before an optional snap to the requested
				// room.
				r.normalizedPosition = new Vector2(0, 1);
			}

			if(scrollTo != null) {
				items.SnapToItem(scrollTo);
			}

			// Buttons are enabled only after every item exists, because Setup leaves them
			// disabled.
			createdItems.ForEach(i => i.RefreshButtonState());
		}

		public override void Close() {
			base.Close();

			foreach(Transform child in items.Transform) {
				BuildRoomItem item = child.GetComponent<BuildRoomItem>();
				if(item) {
					item.Disable();
				}
			}

			// Closing without picking a room switches build mode off.
			if(!PressedItem) {
				HospitalRoom.Build.Disable();
			}

			tabs.OnIndexChanged -= SetItems;

			ResetNewContentHint();
		}

		public void ResetNewContentHint() {
			// Clears the player's new-content flag and hides the hint on every room placeholder in
			// the active hospital.
			GameController.Instance.Player.UnlockedNewContent = false;

			foreach(RoomPlaceholder rp in HospitalController.Instance.Active.GetComponentsInChildren<RoomPlaceholder>()) {
				rp.SetHint(false);
			}
		}
	}
}
