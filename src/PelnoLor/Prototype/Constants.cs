using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Core;
using Newtonsoft.Json;
using UnityEngine;

namespace PelnoLor.Prototype
{
	/// <summary>
	/// Global constant values.
	/// Note about constants:
	/// They need to be explicitely assigned from the 
	/// Constants Table key to a variable
	/// otherwise there will be runtime errors
	/// </summary>
	[Serializable]
	public class Constants : IInitializable
	{
		/// <summary>
		/// Constants Unique Instance.
		/// </summary>
		private static Constants unique;

		private static bool isInitialized;
		private static bool canBeInitialized;
        
		[Serializable]
		public class ConstantsCollection
		{				
			public Constant[] Data;
		}
        
		[SerializeField] private List<Constant> constants;
        private Dictionary<string, Constant> values;

		private Constants ()
		{
			values = new Dictionary<string, Constant> ();
		}

		/// <summary>
		/// Gets the base instance of the <see cref="Constants"/> object.
		/// </summary>
		/// <value>The base instance.</value>
		public static Constants Instance
		{
			get
			{
				if (unique == null)
				{
					unique = new Constants ();
				}
				return unique;
			}
		}

		public bool IsInitialized
		{
			get { return isInitialized; }
		}

		public bool CanBeInitialized
		{
			get { return Constants.canBeInitialized; }
		}

		public float Get (string key)
		{
			if (values.ContainsKey (key))
			{
				return values [key].Value;
			}
			else
			{
				throw new Prototypes.PrototypeException ("Unable to find constant! " + key);
			}
		}

		public bool Contains (string key)
		{
			return values.ContainsKey (key);
		}

		private void AddCustomConstantsThatAreNotInConfig()
		{
            var customConstants = new [] {
                new Constant("RentPharmacySlotDuration", 6 * 60 * 60),
                new Constant("RentPharmacySlotBasePrice", 10), //+(n*5), n is the number of rental units that the character currently has
                new Constant("RentPharmacySlotIncreasePrice", 5),
                new Constant("GameId", 113)
			};

			foreach (var c in customConstants)
			{
                if (!values.ContainsKey(c.Key)) {
                    values.Add(c.Key, c);
                }
			}
		}

        protected void TryToInitialize() {
            if (this.values == null) {
                this.values = new Dictionary<String, Constant> ();
            }

            var collection = JsonUtility.FromJson<ConstantsCollection>(ConfigAssetResources.Instance.Get (Tables.Constants));
            this.constants = collection.Data.ToList();

            foreach (Constant c in this.constants) {
                if (!this.values.ContainsKey (c.Key)) {
                    this.values.Add (c.Key, c);
                }
            }

            this.AddCustomConstantsThatAreNotInConfig();

            this.constants = null;
        }

        public void Initialize() {
            this.TryToInitialize ();
            Constants.isInitialized = true;
        }

        public void EnableInitialisation() {
            Constants.canBeInitialized = true;
        }

		#region Constants Exceptions


		/// <summary>
		/// Constants exceptions.
		/// </summary>
		private class ConstantsException: System.Exception
		{

			/// <summary>
			/// Initializes a new instance of the <see cref="PelnoLor.Prototype.Constants+ConstantsException"/> class.
			/// </summary>
			public ConstantsException (string message) : base (message)
			{
			}
		}


		#endregion Constants Exceptions
	}
}
