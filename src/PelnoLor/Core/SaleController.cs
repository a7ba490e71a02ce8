/*
 * Runs at most one timed sale at a time and keeps its state as JSON through SaveHandler.Module.
 * Tick subscribes once to player, hospital, patient, pin and game-start events, and each event
 * calls Trigger with a trigger kind. Trigger takes the first Sale prototype with that kind, checks
 * the cooldown and earlier use, reads a progress counter and, if the sale's threshold is met,
 * calls Add. Add makes it the current sale with a start and end time, then fires HasChanged, which
 * the constructor wires to Save, so each new sale is written out once Load has run.
 */
using PelnoLor.Exception;
using PelnoLor.Hospital;
using NonPlayerCharacter;
using PelnoLor.Prototype;
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using PelnoLor.Container;
using PelnoLor.Hospital.UI;
using PelnoLor.UI;

namespace PelnoLor.Core
{
	[System.Serializable]
	public class SaleController : RawDataContainer, ISaveable, ILoadable
	{
		/// <summary>
		/// Lazily created shared instance returned by Instance.
		/// </summary>
		private static SaleController unique = null;

		public static SaleController Instance
		{
			get
			{
				if (unique == null)
				{
					unique = new SaleController();
				}
				return unique;
			}
		}

		public delegate void BoosterCallback();
		public event BoosterCallback HasChanged;

		private string name = "Sales";

		[SerializeField] private Sale current = null;
		[SerializeField] private string startTime = null;
		[SerializeField] private string endTime = null;
		[SerializeField] private int duration = 0;
		[SerializeField] private List<Sale> data = null;

		private SaleController() { 
			// Both times start at DateTime.MinValue, so before any sale Remaining is -1 and the
			// cooldown window has long passed.
			startTime = new DateTime().ToString();
			endTime = new DateTime().ToString();
			// Persists state whenever FireChanged runs.
			HasChanged += Save;
		}

		public bool IsListening { get; private set; }

		public Sale Current { get { return current; } }

		private List<Sale> Data { get { if (data == null) { data = new List<Sale>(); } return data; } }

		public DateTime StartTime { get { return DateTime.Parse(startTime); } }

		public DateTime EndTime { get { return DateTime.Parse(endTime); } }

		public int Remaining 
		{
			get
			{
				if (DateTime.Compare(DateTime.UtcNow, EndTime) < 0)
				{
					// Whole seconds left, truncated: an end 90.7 seconds away gives 90.
					return (int)(EndTime - DateTime.UtcNow).TotalSeconds;
				}
				return -1;
			}
		}
		/// <summary>
		/// Needs a current sale and at least one full second remaining.
		/// </summary>
		public bool IsActive { get { return current != null && Remaining > 0; } }

		public ShopDialog.TabTypes ShopTabType
		{
			get
			{
				// Finds the offer whose Id equals the first OfferBase entry of the current sale
				// and maps its shop to a tab, falling back to HardCurrency; it reads Current, so a
				// sale must be set.
				foreach (Offer offer in Prototypes.Instance.All.OfType<Offer>().Distinct())
				{
					if (offer.Id == Current.OfferBase[0])
					{
						foreach (ShopDialog.TabTypes tabType in ShopDialog.TabToShopTypes.Keys)
						{
							if (ShopDialog.TabToShopTypes[tabType] == offer.Shop)
							{
								return tabType;
							}
						}
					}
				}
				return ShopDialog.TabTypes.HardCurrency;
			}
		}

		public bool IsSaved { get; private set; }
		public bool IsLoaded { get; private set; }

		public override bool CanBeInitialized { get { return true; } }

		public void Tick(float deltaTime)
		{
			// Tick retries the subscriptions until ListenTo gets through without an
			// InitialisationException.
			if (!IsListening)
			{
				ListenTo();
			}
		}
		public void ListenTo()
		{
			try
			{
				GameController.Instance.Player.LeveledUp += (Player player) => 
				{
					Trigger(Sale.Triggers.LevelUp);
				};
				GameController.Instance.Player.RecievedCurrency += (Currencies currency, float amount) =>
				{
					// Only experience gains count for the XP trigger.
					if (currency == Currencies.Experience) 
					{
						Trigger(Sale.Triggers.XP);
					}
				};
				HospitalController.Instance.Active.CreatedRoom += () =>
				{
					Trigger(Sale.Triggers.Rooms);
				};
				Patient.Cured += (NPC npc) =>
				{
					Trigger(Sale.Triggers.Treatments);
				};
				ActivityPin.Collected += () =>
				{
					Trigger(Sale.Triggers.Pins);
				};
				GameController.Started += () =>
				{
					Trigger(Sale.Triggers.Logins);
				};
				IsListening = true;
			}
			catch (InitialisationException exception)
			{
				Debug.LogError(exception);
			}
		}
		public bool IsAvailable(Sale.Triggers trigger)
		{
			// No sale starts until SaleCoolDown seconds after the previous sale's end, measured on
			// the game's global time.
			if (DateTime.Compare(GameController.Instance.GlobalTime, 
				EndTime.AddSeconds(Constants.Instance.Get("SaleCoolDown"))) < 0)
			{
				return false;
			}

			Sale sale = GetSaleByTrigger(trigger);

			if (sale == null)
			{
				return false;
			}

			if (sale.IsRepeatable)
			{
				return true;
			}

			// A one-time sale is offered only if it is not already recorded.
			return !data.Contains(sale);
		}

		private Sale GetSaleByTrigger(Sale.Triggers trigger)
		{
			foreach (Sale sale in Prototypes.Instance.All.OfType<Sale>())
			{
				// The first matching prototype wins, so other sales with the same trigger are
				// never chosen.
				if (sale.Trigger == trigger)
				{
					return sale;
				}
			}
			return null;
		}

		public void Trigger(Sale.Triggers trigger)
		{
			if (!IsAvailable(trigger))
			{
				return;
			}

			Sale sale = GetSaleByTrigger(trigger);

			if (sale == null)
			{
				return;
			}
			// Login, pin and treatment counts come from saved counters that default to 0.
			int currentValue = 0;
			switch (sale.Trigger)
			{
				case Sale.Triggers.LevelUp:
					currentValue = (int)GameController.Instance.Player.Level;
					break;
				case Sale.Triggers.Logins:
					currentValue = SaveHandler.Module.Get("Started", 0);
					break;
				case Sale.Triggers.Pins:
					currentValue = SaveHandler.Module.Get("ActivityPinsCollected", 0);
					break;
				case Sale.Triggers.Rooms:
					currentValue = HospitalController.Instance.AllRooms.Count();
					break;
				case Sale.Triggers.Treatments:
					currentValue = SaveHandler.Module.Get("PatientsCured", 0);
					break;
				case Sale.Triggers.XP:
					currentValue = (int)GameController.Instance.Player.Xp;
					break;
			}
			if (sale.IsRepeatable)
			{
				// A repeatable sale fires when the counter is an exact multiple of Value: with
				// Value 5 it fires at 0, 5, 10 and so on.
				float remainder = currentValue % sale.Value;
				if (remainder == 0)
				{
					Add(sale);
				}
			}
			else if (currentValue >= (int)sale.Value)
			{
				// A one-time sale fires once the counter reaches Value, for example level 7
				// against Value 5.
				Add(sale);
			}
		}

		public void Add(Sale prototype)
		{
			// Replaces any sale already running.
			current = prototype;
			duration = (int)current.Duration;
			startTime = GameController.Instance.GlobalTime.ToString();
			// The end is the start plus the sale duration in seconds.
			endTime = StartTime.AddSeconds(duration).ToString();
			data.Add(current);
			FireChanged();
		}

		public void Load()
		{
			if (IsLoaded)
			{
				return;
			}
			// With nothing saved, the default JSON holds an empty data list.
			string json = SaveHandler.Module.Get(name, "{ \"data\" : [ ] }");
			// Overwrites the serialized fields of this same instance in place.
			JsonUtility.FromJsonOverwrite(json, this);
			IsLoaded = true;
		}

		public void Save()
		{
			// Nothing is written until a Load has filled the state.
			if (IsLoaded)
			{
				string json = JsonUtility.ToJson(this, false);
				SaveHandler.Module.Set<string>(name, json);
				SaveHandler.Module.Save("BoosterController.Save");
			}
		}

		protected override void TryToInitialize()
		{
			Load();
		}

		public void FireChanged()
		{
			if (HasChanged != null)
			{
				HasChanged();
			}
		}
	}
}
