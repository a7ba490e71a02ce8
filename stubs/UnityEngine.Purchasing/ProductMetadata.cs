// Stand-in for Unity IAP: ProductMetadata. The stand-in store lists every product at 0.99 EUR, titled by its id.
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        internal ProductMetadata(string id)
        {
            localizedTitle = id;
            localizedPrice = 0.99m;
            isoCurrencyCode = "EUR";
            localizedPriceString = "€0.99";
        }

        public string localizedTitle { get; private set; }

        public decimal localizedPrice { get; private set; }

        public string isoCurrencyCode { get; private set; }

        public string localizedPriceString { get; private set; }
    }
}
