/*
 * Production duration configuration exposing a value, a duration and a price; the price object is
 * built from the currency string and amount on first read and reused afterwards.
 */
using System;
using UnityEngine;

namespace PelnoLor.Prototype
{
	/// <summary>
	/// Refers to production duration prototypes
	/// </summary>
	[Serializable]
	public class Process : BasePrototype, IPrice
	{
		[SerializeField]
		private int value;
		[SerializeField]
		private int price;
		private Price ingamePrice;
		[SerializeField]
		private string currency;
		[SerializeField]
		private int duration;

		public int Value { get { return value; } }

		public Price Price
		{
			get
			{
				if (ingamePrice == null)
				{
					ingamePrice = new Price(currency.ToEnum<Currencies>(), price);
				}
				return ingamePrice;
			}
		}

		public string Currency { get { return currency; } }

		public int Duration { get { return duration; } }
	}
}
