// Stand-in for Unity IAP: ProductCollection.
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Unity IAP's also has all and WithStoreSpecificID.
    /// </summary>
    public class ProductCollection
    {
        private readonly Product[] all;

        internal ProductCollection(Product[] all)
        {
            this.all = all;
        }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }
}
