// Stand-in for Unity IAP: ProductMetadata. The stand-in store lists each product, titled by its id, at the price and
// currency that the game's offer list (Resources/Config/Assets/PaymentOffers.json) gives its id; the currency's name
// there ("Euro") gives its ISO code and symbol through .NET's region data. A product that the list gives no price in
// money is listed without one.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        // The offer list, read once for all products.
        private static readonly Lazy<JArray> offers = new Lazy<JArray>(() =>
        {
            TextAsset text = Resources.Load<TextAsset>("Config/Assets/PaymentOffers");
            return text == null ? new JArray() : JArray.Parse(text.text);
        });

        internal ProductMetadata(string id)
        {
            localizedTitle = id;
            isoCurrencyCode = string.Empty;
            localizedPriceString = string.Empty;
            JToken offer = offers.Value.FirstOrDefault(o => (string)o["id"] == id);
            RegionInfo region = offer == null ? null : CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new RegionInfo(c.Name)).FirstOrDefault(r => r.CurrencyEnglishName == (string)offer["currency"]);
            if (region == null)
            {
                return;
            }
            localizedPrice = (decimal)offer["price"];
            isoCurrencyCode = region.ISOCurrencySymbol;
            localizedPriceString = region.CurrencySymbol + localizedPrice.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public string localizedTitle { get; private set; }

        public decimal localizedPrice { get; private set; }

        public string isoCurrencyCode { get; private set; }

        public string localizedPriceString { get; private set; }
    }
}
