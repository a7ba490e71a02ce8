using PelnoLor;
using PelnoLor.Core;
using System;
using UnityEngine;

[Serializable]
public class Price : IComparable<Price>
{
	[SerializeField]
	private float value;
	[SerializeField]
	private Currencies currency;
	[SerializeField]
	private bool inverted;

	[SerializeField]
	private bool collected;

	private static Player player { get { return GameController.Instance.Player; } }

	/// <summary>
	/// Creates a new price consisting of the amount of time and the required currency level.
	/// </summary>
	public Price(Currencies currency, float value)
	{
		this.currency = currency;
		this.value = value;
		this.inverted = false;
	}

	/// <summary>
	/// Creates a new price consisting of the amount of time and the required currency level.
	/// </summary>
	public Price(Currencies currency, float value, bool isCredit)
	{
		this.currency = currency;
		this.value = value;
		this.inverted = isCredit;
	}

	/// <summary>
	/// Gets the amount of time / money required for the action.
	/// </summary>
	public float Value { get { return value; } }

	/// <summary>
	/// Gets the currency required for the specified value.
	/// </summary>
	public Currencies Currency { get { return currency; } }

	/// <summary>
	/// Gets the IsCredit, + or -
	/// </summary>
	public bool IsInverted { get { return inverted; } }

	/// <summary>
	/// True if this object ha alredy been collected or bought.
	/// </summary>
	public bool Collected { get { return collected; } }

	/// <summary>
	/// Checks if the player can buy this price / obtais the required currency.
	/// </summary>
	public bool CanBeBought { get { return (player.Get(Currency)>= Value || IsInverted) && !Collected; } }

	/// <summary>
	/// Buys the price if the player can affort it.
	/// </summary>
	public void Buy(string action = "Undefined")
	{
		if (!CanBeBought)
			return;

		if (this.inverted)
			throw new Exception("Unable to buy a credit!");

		player.Add(Currency, -(int)Mathf.Round(Value));

		if (this.Currency == Currencies.HardCurrency)
			TrackingHandler.Instance.Track(action, this.Value);
	}

	/// <summary>
	/// Collectes the price 
	/// </summary>
	public void Collect(float factor = 1f)
	{
		if (collected)
			return;

		if (!this.inverted)
			throw new Exception("Unable to collect a negative price!");

		player.Add(Currency, (int)Mathf.Round(Value * factor));
		collected = true;
	}

	public override string ToString()
	{
		return value.ToCurrency();
	}

	public int CompareTo(Price other)
	{
		if (other == null)
			return 1;

		//hard currency is first prio
		if (other.Currency != Currency)
		{
			if (Currency == Currencies.HardCurrency && other.Currency == Currencies.SoftCurrency)
				return -1;
			else if (Currency == Currencies.SoftCurrency && other.Currency == Currencies.HardCurrency)
				return 1;
		}

		if (other.value == value)
			return 0;

		return (this.value < other.value ? -1 : 1);
	}
}
