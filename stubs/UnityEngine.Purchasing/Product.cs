// Stand-in for Unity IAP: Product.
namespace UnityEngine.Purchasing
{
    /// <summary>
    /// availableToPurchase is always true here; in Unity IAP the store decides it.
    /// </summary>
    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata(definition.id);
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get; private set; }

        public string transactionID { get; internal set; }

        public string receipt { get; internal set; }
    }
}
