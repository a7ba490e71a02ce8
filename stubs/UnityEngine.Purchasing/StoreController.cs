// Stand-in for Unity IAP: the store behind IStoreController/IExtensionProvider. A store answers a purchase later: on
// the following frame (by a coroutine of a scene object of its own, as Unity IAP keeps one) it fails (PaymentDeclined)
// unless a test has set StandardPurchasingModule.TestPaid; then it is handed to ProcessPurchase with a receipt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    internal class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private class Answerer : MonoBehaviour
        {
        }

        private readonly IStoreListener listener;
        private Answerer answerer;

        public StoreController(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection(definitions.Select(d => new Product(d)).ToArray());
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (answerer == null)
            {
                answerer = new GameObject("Purchasing stand-in").AddComponent<Answerer>();
                Object.DontDestroyOnLoad(answerer.gameObject);
            }
            answerer.StartCoroutine(Answer(product));
        }

        private IEnumerator Answer(Product product)
        {
            yield return null;
            if (!StandardPurchasingModule.TestPaid)
            {
                Debug.Log("[Purchasing stand-in] purchase of " + product.definition.id + " unpaid");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                yield break;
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
