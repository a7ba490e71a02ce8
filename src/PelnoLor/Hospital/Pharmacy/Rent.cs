/*
 * Holds the expiry moment of a pharmacy slot rent, computed as the current UTC time plus a
 * configured duration in seconds. Unity cannot serialize DateTime, so the moment is stored as a
 * string and rebuilt after loading.
 */
using System;
using UnityEngine;
using PelnoLor.Prototype;

namespace PelnoLor.Hospital.Pharmacy {
	[Serializable]
	public class Rent : ISerializationCallbackReceiver {

		public static int Duration {
			get {
				// int.MinValue marks the value as not yet read, so the constant is looked up once.
				if (duration == int.MinValue) {
					duration = (int)Constants.Instance.Get("RentSlotsPharma");
				}
				return duration;
			}
		}
		private static int duration = int.MinValue;

		[SerializeField] private string ultimatumString;
		[NonSerialized] private DateTime ultimatum;
		public DateTime Ultimatum { get { return ultimatum; } }
		/// <summary>
		/// A default ultimatum means the rent never started, so it counts as expired.
		/// </summary>
		public bool Expired { get { return ultimatum == default(DateTime) || DateTime.Compare(Ultimatum, DateTime.UtcNow) <= 0; } }

		public Rent(bool start) {
			if (start == false) {
				return;
			}
			ultimatum = DateTime.UtcNow.AddSeconds(Duration);
		}

		public void OnBeforeSerialize() {
			ultimatumString = ultimatum.ToString();
		}

		public void OnAfterDeserialize() {
			// A missing string becomes the default DateTime, which makes the loaded rent expired.
			if (string.IsNullOrEmpty(ultimatumString)) {
				ultimatumString = new DateTime().ToString();
			}
			ultimatum = DateTime.Parse(ultimatumString);
		}

		public override string ToString() {
			return GetType().Name + "(Expired = " + Expired + ", Ultimatum = " + Ultimatum + ")";
		}
	}
}
