namespace PelnoLor.Core
{
	using PelnoLor.Medicine;
	using PelnoLor.Prototype;

	using System;

	using UnityEngine;

	/// <summary>
	/// Storage Object for the Players current attributes.
	/// Also checks and logically adjusts matching changes like a level up.
	/// 
	/// Technical note: Serializable class for the save file, thus needs to be marked as 'Serializable'.
	/// </summary>
	[System.Serializable]
	public class Player : ILoadable, ISaveable, ISerializationCallbackReceiver
	{
		#region Fields

		[SerializeField]
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredString time;
		[SerializeField]
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredString name;
		[SerializeField]
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt xp;
		[SerializeField]
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt level = 1;
		[SerializeField]
		private int id;
		[SerializeField]
		private long userId;
		[SerializeField]
		private long uId;

		[SerializeField]
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt softCurrency;
		[SerializeField]
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt hardCurrency;
		[SerializeField]
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt inventoryLevel = 1;
		[SerializeField]
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt books;

		[SerializeField]
		private bool purchasedNoAds;
		[SerializeField]
		private bool unlockedNewContent;
		[SerializeField]
		private bool unlockedObservation;
		[SerializeField]
		private string transferCooldown;
		
		private DateTime dateTime;
		private LevelDefinition current;
		private LevelDefinition next;
		#endregion
		#region Constructor
		public Player(bool serializationBlocker)
		{
			this.Time = DateTime.UtcNow;

			this.Level = Mathf.Max(1, (int)this.Level);
			PlayerPrefs.SetInt("TutorialsEnabled", 1);

			if (this.id == 0)
			{
				this.id = GameUtility.Random(10000000, int.MaxValue);
			}

			string idString = this.Id.ToString();
			if (idString.Length > 8)
			{
				idString = idString.Substring(0, 8);
				this.id = int.Parse(idString);
			}

			if (this.UserId == 0L)
			{
				this.UserId = DateTime.Now.Ticks;
			}
			this.UnlockedNewContent = false;
			this.UnlockedObservation = false;
			this.PurchasedNoAds = false;
			this.Changed += player =>
			{
				this.Save();
			};
		}
		#endregion
		#region Events

		/// <summary>
		/// A delegate for any event which conveys information about a player.
		/// </summary>
		/// <param name="player">The player the data is associated.</param>
		public delegate void PlayerEvent(Player player);

		/// <summary>
		/// A event invokes if something in the Player changes. Of course it invokes on LeveledUp.
		/// </summary>
		public event PlayerEvent Changed;

		/// <summary>
		/// A event recieved when the player levels up or if the level gets forced to change.
		/// </summary>
		public event PlayerEvent LeveledUp;

		public event PlayerEvent UnlockedDoctorFeatures;

		/// <summary>
		/// An event which invokes for every amount a player gets if the amount is not negative.
		/// </summary>
		public event CurrencyCallback RecievedCurrency;

		/// <summary>
		/// An event which invokes for every amount a player spends.
		/// </summary>
		public event CurrencyCallback SpentCurrency;

		public delegate void CurrencyCallback(Currencies currency, float amount);
		#endregion
		#region Properties
		/// <summary>
		/// The time this player has last interacted with the game.
		/// </summary>
		public DateTime Time
		{
			get
			{
				return this.dateTime;
			}
			set
			{
				this.dateTime = value;
				this.time = this.dateTime.ToString();
			}
		}

		public DateTime TransferCooldown
		{
			get
			{
				if (transferCooldown == null || transferCooldown == string.Empty)
				{
					transferCooldown = DateTime.UtcNow.ToString();
				}
				return DateTime.Parse(transferCooldown);
			}
			set
			{
				transferCooldown = value.ToString();
				FireChanged();
			}
		}

		public double TransferCooldownRemaining
		{
			get
			{
				return (TransferCooldown - DateTime.UtcNow).TotalSeconds;
			}
		}

		public bool TransferCooldownIsOver
		{
			get
			{
				return TransferCooldownRemaining <= 0;
			}
		}

		/// <summary>
		/// The name of the doctor.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredString Name
		{
			get
			{
				return this.name;
			}
			set
			{
				name = value;
				FireChanged();
			}
		}

		/// <summary>
		/// The current level of the player reflected by the current in game level.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Level
		{
			get
			{
				return this.level;
			}
			private set
			{
				this.level = value;
			}
		}

		/// <summary>
		/// The experience amount the player has gained so far.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Xp
		{
			get
			{
				return this.xp;
			}
			private set
			{
				this.xp = value;
			}
		}

		/// <summary>
		/// The identifier stored per app install.
		/// </summary>
		public long Id
		{
			get
			{
				string savedId = string.Empty;

				if (PlayerPrefs.HasKey("SetUID"))
					savedId = PlayerPrefs.GetString("SetUID", string.Empty);

				if (savedId == string.Empty)
				{
					savedId = GameUtility.GenerateUserId().ToString();
					PlayerPrefs.SetString("SetUID", savedId);
					PlayerPrefs.Save();
				}

				this.UID = long.Parse(savedId);
				return UID;
			}
		}

		/// <summary>
		/// The unique identifier.
		/// </summary>
		public long UID
		{
			get
			{
				return this.uId;
			}
			private set
			{
				this.uId = value;
			}
		}

		/// <summary>
		/// The identifier unique per player.
		/// </summary>
		public long UserId
		{
			get
			{
				return this.userId;
			}
			private set
			{
				this.userId = value;
			}
		}

		/// <summary>
		/// The experience required to reach the next level.
		/// </summary>
		public int RequiredXp
		{
			get
			{
				if (Prototypes.Instance.IsMaximumLevel((int)this.level))
					return 0;

				if (next == null)
					next = Prototypes.Instance.GetLevel((int)this.Level + 1);

				return this.next.Xp;
			}
		}
		/// <summary>
		/// The cargo confection of the player.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt InventoryLevel
		{
			get { return this.inventoryLevel; }
			set
			{
				//if the value is not higher, we reject the new value
				if (this.inventoryLevel >= value)
					return;

				this.inventoryLevel = value;
				this.FireChanged();
			}
		}

		public bool InventoryIsAtMaximumLevel
		{
			get
			{
				Upgrade upgrade = Prototypes.Instance.GetInventoryUpgradeForLevel(this.InventoryLevel + 1);
				if (upgrade == null)
					return true;

				return this.Level < upgrade.UnlockLevel;
			}
		}

		public bool InventoryIsAlmostFull
		{
			get
			{
				Upgrade upgrade = Prototypes.Instance.GetInventoryUpgradeForLevel(this.InventoryLevel);
				if (upgrade == null)
					return false;

				return upgrade.Capacity - Constants.Instance.Get("InventoryCapacityWarning") <= Medicines.Instance.CollectedCount;
			}
		}

		/// <summary>
		/// A value from 0 to 1, representing the progress of the current level attributes.
		/// </summary>
		/// <example>
		/// At 25% Level 12, since level 12 is at 0% and level 13 at 100%.
		/// </example>
		public float Progress
		{
			get
			{
				if (Prototypes.Instance.IsMaximumLevel((int)this.level))
					return 1f;

				//get the current level if we don't have it yet
				if (current == null)
					current = Prototypes.Instance.GetLevel((int)this.Level);

				if (current == null)
					return 0f;

				//get the next level if we don't have it yet
				if (next == null)
					next = Prototypes.Instance.GetLevel((int)this.Level + 1);

				//return the current xp of the players atm difference against the xp of the current level and its next instance
				return (float)Mathf.Abs(((int)this.xp) - this.current.Xp) / (float)Mathf.Abs(this.next.Xp - this.current.Xp);
			}
		}

		public bool PurchasedNoAds
		{
			get
			{
				return this.purchasedNoAds;
			}
			set
			{
				this.purchasedNoAds = value;
				FireChanged();
			}
		}

		public bool UnlockedNewContent
		{
			get
			{
				return unlockedNewContent;
			}
			set
			{
				unlockedNewContent = value;
				FireChanged();
			}
		}

		public bool UnlockedObservation
		{
			get
			{
				return unlockedObservation;
			}
			set
			{
				unlockedObservation = value;
				FireChanged();
			}
		}

		public bool IsLoaded { get; private set; }
		public bool IsSaved { get; private set; }
		#endregion
		#region Methods
		/// <summary>
		/// Adds a amount in value with the currency attached.
		/// </summary>
		/// <param name="currency">The needed currency/type to be added.</param>
		/// <param name="amount">The amount to add. Also negative values are possible to fine - tune.</param>
		/// <exception cref="ArgumentException">
		/// Thrown if the value to add would bring the amount below 0. If this triggers, fix the value you want to add!
		/// </exception>
		public void Add(Currencies currency, int amount)
		{
			var current = this.Get(currency);

			if (current + amount < 0)
				throw new ArgumentException("Unable to add " + amount + " to " + currency, "amount");

			switch (currency)
			{
				case Currencies.Experience:
					this.xp += amount;
					this.LevelUp();
					break;

				case Currencies.HardCurrency:
					this.hardCurrency = current + amount;
					break;

				case Currencies.SoftCurrency:
					this.softCurrency = current + amount;
					break;
				case Currencies.Books:
					this.books = current + amount;
					if (!SaveHandler.Module.Get("UnlockedDoctorFeatures", false) && amount > 0)
					{
						SaveHandler.Module.Set("UnlockedDoctorFeatures", true);
						FireUnlockedDoctorFeatures();
					}
					break;
			}

			if (amount < 0)
			{
				//only invoke the spend event if someone listens
				if (this.SpentCurrency != null)
					this.SpentCurrency(currency, amount);
			}
			else if (amount > 0)
			{
				//only invoke the receive event if someone listens
				if (this.RecievedCurrency != null)
					this.RecievedCurrency(currency, amount);
			}

			this.FireChanged();
		}

		/// <summary>
		/// Gets the amound of a specific currency.
		/// </summary>
		/// <param name="currency">The currency in question</param>
		/// <returns>The current amount of the player on that exact currency.</returns>
		public int Get(Currencies currency)
		{
			switch (currency)
			{
				case Currencies.HardCurrency:
					return this.hardCurrency;

				case Currencies.SoftCurrency:
					return this.softCurrency;

				case Currencies.Experience:
					return this.xp;

				case Currencies.Books:
					return this.books;
			}

			Debug.LogError("[Player.Get : Invalid currency! " + currency + "]");

			return -1;
		}

		private void LevelUp()
		{
			//Do not go over the maximum
			if (this.Level == GlobalConstants.CurrentMaxLevel)
				return;

			//Nothing to do without enough experience
			if (this.xp < RequiredXp)
				return;

			while (this.xp >= RequiredXp)
			{
				this.Level++;
				current = next;
				if (this.Level + 1 > GlobalConstants.CurrentMaxLevel)
				{
					next = Prototypes.Instance.GetLevel(this.Level);
					break;
				}
				else
					next = Prototypes.Instance.GetLevel(this.Level + 1);
			}

			TuneHandler.Instance.Track(TuneHandler.Events.Level_Achieved, (int)Level);

			//fire leveled up callback
			if (this.LeveledUp != null)
				LeveledUp.Invoke(this);
		}

		public void ForceLevelUp(int levels)
		{
			//since we want to amount of xp which the player must get to reach the next level
			var requiredXp = GetRequiredXP(this.Level + levels);

			this.Add(Currencies.Experience, requiredXp - this.xp + 1);
		}

		public void ForceLevelUpTo(int level)
		{
			//since we want to amount of xp which the player must get to reach the next level
			var requiredXp = GetRequiredXP(level);

			this.Add(Currencies.Experience, requiredXp - this.xp + 1);
		}

		private static int GetRequiredXP(int level)
		{
			return Prototypes.Instance.GetLevel(level).Xp;
		}

		public void PurchaseNoAds()
		{
			this.PurchasedNoAds = true;
		}

		private void FireChanged()
		{
			if (this.Changed != null)
				this.Changed.Invoke(this);

			IsSaved = false;
		}

		private void FireUnlockedDoctorFeatures()
		{
			if (this.UnlockedDoctorFeatures != null)
				this.UnlockedDoctorFeatures.Invoke(this);
		}

		private class PlayerException : Exception
		{
			public PlayerException(string message): base(message)
			{

			}
		}

		public void Save()
		{
			if (!IsLoaded || IsSaved)
				return;

			SaveHandler.Module.Set("Player", JsonUtility.ToJson(this));
			IsSaved = true;
		}
		
		public void Load()
		{
			if (IsLoaded)
				return;

			string data = SaveHandler.Module.Get<string>("Player", string.Empty);
			if (string.IsNullOrEmpty(data))
				data = JsonUtility.ToJson(new Player(true));

			JsonUtility.FromJsonOverwrite(data, this);
			IsLoaded = true;
		}

		public void OnAfterDeserialize()
		{
		}

		public void OnBeforeSerialize()
		{
		}
		#endregion
	}
}
