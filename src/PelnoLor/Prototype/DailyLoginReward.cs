/*
 * Holds read-only data for one daily login reward: which day it belongs to, and which currency it
 * pays and how much.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace PelnoLor.Prototype
{
	/// <summary>
	/// DailyLoginReward prototype.
	/// </summary>
	[Serializable]
	public class DailyLoginReward : BasePrototype
	{
		[SerializeField]
		private int day;
		[SerializeField]
		private string currency;
		[SerializeField]
		private int value;

		public int Day { get { return day; } }

		public Currencies Currency 
		{
			get 
			{
				// Matching ignores case, and any name not listed falls back to SoftCurrency, so
				// "Books" gives Books and "gems" gives SoftCurrency.
				switch (currency.ToLower ())
				{
				case "hardcurrency":
					return Currencies.HardCurrency;
				case "softcurrency":
					return Currencies.SoftCurrency;		
				case "books":
					return Currencies.Books;				
				default:
					return Currencies.SoftCurrency;				
				}
			}
		}

		public int Value { get { return value; } }

	}
}
