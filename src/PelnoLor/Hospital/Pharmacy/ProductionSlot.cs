/*
 * Models one pharmacy production slot, which is either free or must be rented with hard currency.
 * PerformRent starts a timed Rent and registers CheckRent with the game controller to run at its
 * ultimatum. CheckRent then drops the expired rent and raises Expired. Lock state is kept apart
 * from rent state, and both feed IsAvailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PelnoLor.Prototype;

namespace PelnoLor.Hospital.Pharmacy {
	[Serializable]
	public class ProductionSlot {

		public delegate void ProductionSlotCallback (ProductionSlot slot);
		public event ProductionSlotCallback Rented;
		public event ProductionSlotCallback Expired;

		[SerializeField] private int index;
		[SerializeField] private bool isAvailable;
		[SerializeField] private bool isRentRequired = false;
		[SerializeField] private bool isRentActive;		
		[SerializeField] private Rent rent;
		
		private Price price;
		public Price Price {
			get {
				if (price == null) {
					float basePrice = Constants.Instance.Get("RentPharmacySlotBasePrice");
					// The price grows per slot above index 2 and is cached after the first read;
					// for example index 5 costs base + 3 × increase, while indices 0 to 2 give a
					// zero or negative offset, so Max keeps the base price when the increase is
					// non-negative.
					float pr = Mathf.Max(basePrice, basePrice + (Index - 2) * Constants.Instance.Get("RentPharmacySlotIncreasePrice"));
					price = new Price(Currencies.HardCurrency, pr);
				}
				return price;
			}
		}
		public int Index { get { return index; } }
		public bool IsRentRequired { get { return isRentRequired; } }
		/// <summary>
		/// Free slots count as available unless locked; rented slots also need an active rent.
		/// </summary>
		public bool IsAvailable { get { return (IsRentRequired ? isAvailable : true) && !IsLocked; } }
		public Rent Rent { get { return rent; } }
		[SerializeField] private bool isLocked;
		public bool IsLocked { get { return isLocked; } }

		public ProductionSlot(int index, bool requiresRent) {
			// An unstarted Rent has a default ultimatum, so it reads as expired from the start.
			if (rent == null) {
				rent = new Rent(false);
			}
			this.index = index;
			this.isAvailable = !requiresRent;
			this.isRentRequired = requiresRent;
		}

		public void CheckRent() {
			if (Rent == null) {
				return;
			} else {
				// On expiry the rent is nulled and the slot made unavailable before listeners run,
				// so handlers see the final state.
				if (Rent.Expired == true) {
					rent = null;
					isRentActive = false;
					isAvailable = false;
					if (Expired != null) {
						Expired.Invoke(this);
					}
				}
			}
		}

		public void PerformRent() {
			rent = new Rent(true);
			isRentActive = true;
			isAvailable = true;
			// Register Time Ultimatum to the Game Core
			GameController.Instance.AddGameProcess(rent.Ultimatum, CheckRent);
			if (Rented != null) {
				Rented.Invoke(this);
			}
		}

		public void CheckLock(bool lockedMedicine) {
			List<int> cachedShelvesWhichLock = new List<int>() { 2, 5 };
			// Only indices of 3 and above that are not 5 follow the medicine lock, e.g. index 4
			// locks and index 5 never does.
			if (!cachedShelvesWhichLock.Contains(index) && index >= 3) {
				SetLocked(lockedMedicine);
			}
		}

		public void SetLocked(bool locked) {
			isLocked = locked;
		}

		public override string ToString() {
			return GetType().Name + "(Index = " + index + ", IsAvailable = " + IsAvailable + ", Ultimatum = " + Rent.Ultimatum + ")";
		}
	}
}
