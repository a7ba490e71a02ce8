using System.Collections.Generic;
using UnityEngine;
using Alvario.Modules.Core;
using Alvario.Modules.Payment;

namespace Alvario.Modules.Payment.Example
{
    public class Example : MonoBehaviour
    {
        protected readonly List<PaymentItem> TestPaymentItems = new List<PaymentItem>
        {
            new PaymentItem
            {
                BonusValue = 10,
                Value = 20,
                IsBonusOffer = false,
                PackageId = "com.alvario.package01",
                Tier = "1"
            },
            new PaymentItem
            {
                BonusValue = 15,
                Value = 40,
                IsBonusOffer = false,
                PackageId = "com.alvario.package02",
                Tier = "2"
            },
            new PaymentItem
            {
                BonusValue = 30,
                Value = 100,
                IsBonusOffer = false,
                PackageId = "com.alvario.package03",
                Tier = "3"
            }
        };

        private void Start()
        {
            // Create payment module
            var paymentModule = FindObjectOfType<PaymentModule>() ?? new GameObject().AddComponent<PaymentModule>();

            // Don't destroy payment module object
            DontDestroyOnLoad(paymentModule);

            // Register module
            ModuleManager.RegisterModule<IPaymentModule>(paymentModule);

            // Tell the module all payment items
            paymentModule.SetPaymentItems(TestPaymentItems);

            paymentModule.SetGameId(101); // game id/number from userpool
            paymentModule.SetPaymentUrl("127.0.0.1"); // the url to your payment validation server
            paymentModule.SetPlayerId(1); // the user id in your game - needed for payment validation
            paymentModule.SetServerId(1); // the server id - needed for payment validation

            // Listen for payment errors
            paymentModule.OnError -= OnPaymentError;
            paymentModule.OnError += OnPaymentError;

            // Listen for payment successfully initialization
            paymentModule.OnPaymentInitialized -= OnPaymentInitialized;
            paymentModule.OnPaymentInitialized += OnPaymentInitialized;

            // Listen for successful purchases
            paymentModule.OnPaymentSuccessfully -= OnPaymentSuccessfully;
            paymentModule.OnPaymentSuccessfully += OnPaymentSuccessfully;

            // Listen for restored purchases
            paymentModule.OnProductRestored -= OnProductRestored;
            paymentModule.OnProductRestored += OnProductRestored;

            // Listen for purchases (this is called immediately after the purchase but the payment callback might be delayed for 48h)
            paymentModule.OnPurchase -= OnPaymentPurchase;
            paymentModule.OnPurchase += OnPaymentPurchase;

            // Listen for cancled purchaes
            paymentModule.OnUserCanceled -= OnUserCanceled;
            paymentModule.OnUserCanceled += OnUserCanceled;

            // Initialize module
            paymentModule.Initialize();

            // Paymen module is now ready for TEST purchases
        }

        private void OnUserCanceled()
        {
            Debug.LogWarning("User cancled payment");
        }

        private void OnPaymentPurchase(UnityEngine.Purchasing.Product product)
        {
            Debug.Log("User purchased product " + product.metadata.localizedTitle);
        }

        private void OnPaymentSuccessfully(UnityEngine.Purchasing.Product product)
        {
            Debug.Log("Payment server validated the user's purchase");
        }

        private void OnProductRestored(UnityEngine.Purchasing.Product product)
        {
            Debug.Log("The item " + product.definition.storeSpecificId + " has been restored.");
        }

        private void OnPaymentInitialized()
        {
            Debug.Log("Payment successfully initialized");
        }

        private void OnPaymentError(string msg)
        {
            Debug.LogError("Error occurred:" + msg);
        }

        public void Purchase(int package)
        {
            if (package < 0 || package >= TestPaymentItems.Count)
            {
                return;
            }

            var pm = ModuleManager.GetModule<IPaymentModule>();
            pm.Purchase(TestPaymentItems[package].PackageId);
        }

        private void OnDestroy()
        {
            ModuleManager.UnregisterAllModules();
        }
    }
}
