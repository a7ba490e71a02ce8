// Stand-in for Unity IAP: UnityPurchasing.Initialize hands the listener a store controller whose products are the
// configured ones.
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener, builder.Products);
            Debug.Log("[Purchasing stand-in] initialized with " + builder.Products.Count + " products");
            listener.OnInitialized(controller, controller);
        }
    }
}
