/*
 * Runs PaymentModule purchases against the test store and payment server. CreateModule resets the
 * static store, configures one consumable item, the ids and the payment URL, and hooks the error
 * and success callbacks into lists before it initializes. Each test makes a purchase, steps frames
 * until a callback fires, and checks which list got the result.
 */
using System.Collections.Generic;
using Alvario.Modules.Payment;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// gives the tests a fresh store: the module keeps the store controller in static fields
    /// </summary>
    public class FreshStorePaymentModule : PaymentModule
    {
        /// <summary>
        /// Clearing both static fields makes the next Initialize set up a new store instead of
        /// reusing one from an earlier test.
        /// </summary>
        public static void ForgetStore()
        {
            MyStoreController = null;
            MyStoreExtensionProvider = null;
        }
    }

    [Collection("Engine")]
    public class PaymentTests
    {
        private readonly List<string> errors = new List<string>();
        private readonly List<Product> paid = new List<Product>();

        private PaymentModule CreateModule()
        {
            FreshStorePaymentModule.ForgetStore();
            var module = new GameObject("PaymentModule").AddComponent<PaymentModule>();
            module.OnRegister();
            module.SetPaymentItems(new List<PaymentItem> { new PaymentItem { PackageId = "khmhc01", Value = 100, Type = ProductType.Consumable } });
            module.SetGameId(113);
            module.SetPaymentUrl("https://pay.example/mobile/mobilepay.php");
            module.SetPlayerId(42);
            module.SetServerId(1);
            module.OnError += errors.Add;
            module.OnPaymentSuccessfully += paid.Add;
            module.Initialize();
            return module;
        }

        [Fact]
        public void APurchaseEndsUnpaidInTheErrorCallback()
        {
            var module = CreateModule();
            try
            {
                module.Purchase("khmhc01");
                // One frame is enough for the unpaid purchase to reach OnError with a message
                // naming the product.
                FrameLoop.Step();

                Assert.Single(errors);
                Assert.Contains("khmhc01", errors[0]);
                Assert.Empty(paid);
            }
            finally
            {
                Object.DestroyImmediate(module.gameObject);
            }
        }

        [Fact]
        public void APaidPurchaseIsValidatedByThePaymentServer()
        {
            using (var server = new ServerScope())
            {
                var module = CreateModule();
                // The store reports the purchase as paid and the server accepts it, so the
                // validated product is expected in the success list.
                StandardPurchasingModule.TestPaid = true;
                server.Server.TestPaid = true;
                try
                {
                    module.Purchase("khmhc01");
                    // Stepping stops at the first callback of either kind, so a failure shows up
                    // as an error rather than as an endless wait.
                    ServerScope.StepUntil(() => paid.Count > 0 || errors.Count > 0);

                    Assert.Empty(errors);
                    Assert.Equal("khmhc01", Assert.Single(paid).definition.id);
                }
                finally
                {
                    // TestPaid is static and would carry into the unpaid purchase test, so it is
                    // reset here.
                    StandardPurchasingModule.TestPaid = false;
                    Object.DestroyImmediate(module.gameObject);
                }
            }
        }
    }
}
