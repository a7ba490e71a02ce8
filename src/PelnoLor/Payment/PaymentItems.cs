/*
 * Holds the fixed catalogue of purchasable packages that PaymentManager.Initialize passes to the
 * payment module.
 */
using System.Collections.Generic;
using UnityEngine;
using Alvario.Modules.Payment;

namespace PelnoLor.Payment
{
    public class PaymentItems : MonoBehaviour
    {
        /// <summary>
        /// Each PackageId is also the product id handled in OnPaymentSuccessfully. For packages
        /// other than khmnoads and khmstarterpack, Value is the hard currency granted. Those two
        /// hold Value 1 because their rewards are set in code. Each sale entry has the same Value
        /// as its regular pack but sets IsBonusOffer, and its BonusValue is 50.
        /// </summary>
        public static readonly List<PaymentItem> Items = new List<PaymentItem>
        {
            new PaymentItem {Value = 20, BonusValue = 0, IsBonusOffer = false, PackageId = "khmhardcurrencypack01", Tier = "2"},
            new PaymentItem {Value = 55, BonusValue = 0, IsBonusOffer = false, PackageId = "khmhardcurrencypack02", Tier = "5"},
            new PaymentItem {Value = 120, BonusValue = 10, IsBonusOffer = false, PackageId = "khmhardcurrencypack03", Tier = "10"},
            new PaymentItem {Value = 260, BonusValue = 20, IsBonusOffer = false, PackageId = "khmhardcurrencypack04", Tier = "20"},
            new PaymentItem {Value = 700, BonusValue = 30, IsBonusOffer = false, PackageId = "khmhardcurrencypack05", Tier = "50"},
            new PaymentItem {Value = 1, BonusValue = 0, IsBonusOffer = false, PackageId = "khmnoads", Tier = "2"},
            new PaymentItem {Value = 1, BonusValue = 0, IsBonusOffer = false, PackageId = "khmstarterpack", Tier = "3"},
            new PaymentItem {Value = 20, BonusValue = 50, IsBonusOffer = true, PackageId = "khmhardcurrencypack01sale", Tier = "1"},
            new PaymentItem {Value = 55, BonusValue = 50, IsBonusOffer = true, PackageId = "khmhardcurrencypack02sale", Tier = "3"},
            new PaymentItem {Value = 120, BonusValue = 50, IsBonusOffer = true, PackageId = "khmhardcurrencypack03sale", Tier = "5"},
            new PaymentItem {Value = 260, BonusValue = 50, IsBonusOffer = true, PackageId = "khmhardcurrencypack04sale", Tier = "9"},
            new PaymentItem {Value = 700, BonusValue = 50, IsBonusOffer = true, PackageId = "khmhardcurrencypack05sale", Tier = "23"}
        };
    }
}
