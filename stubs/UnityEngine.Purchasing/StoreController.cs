// Stand-in for Unity IAP: the store behind IStoreController/IExtensionProvider. A purchase fails (PaymentDeclined)
// unless a test has set StandardPurchasingModule.TestPaid; then it is handed to ProcessPurchase with a receipt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    internal class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;

        public StoreController(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection(definitions.Select(d => new Product(d)).ToArray());
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (!StandardPurchasingModule.TestPaid)
            {
                Debug.Log("[Purchasing stand-in] purchase of " + product.definition.id + " unpaid");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }

            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.id + "\"}";
            Debug.Log("[Purchasing stand-in] purchase of " + product.definition.id + " paid (test), transaction " + product.transactionID);
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public void ConfirmPendingPurchase(Product product)
        {
            Debug.Log("[Purchasing stand-in] confirmed " + product.definition.id + ", transaction " + product.transactionID);
        }

        public T GetExtension<T>()
        {
            return (T)(object)this;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            callback(true); // nothing bought before in the stand-in store
        }
    }
}
