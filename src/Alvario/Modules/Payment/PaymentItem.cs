/*
 * Holds one purchasable package's store id, product type and values; Discount gives BonusValue as
 * a rounded percentage of Value minus 100, so 30 and 100 give -70.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Alvario.Modules.Payment
{
    public class PaymentItem
    {
        public int Value;
        public int BonusValue;
        public string Tier;
        public bool IsBonusOffer;
        public string PackageId;
        public ProductType Type;
        public List<int> BonusItems;
        public int IngameCurrency;

        public int Discount
        {
            get { return Mathf.RoundToInt(((float)BonusValue / (float)Value - 1f) * 100.0f); }
        }
    }
}
