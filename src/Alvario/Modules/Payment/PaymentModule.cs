/*
 * Wraps Unity IAP for buying packages that a separate payment server validates before the store
 * purchase is confirmed. Callers set the items, the game, player and server ids and the server
 * URL, then call Initialize. Initialize registers each item that has a package id and starts
 * UnityPurchasing with a nested StoreListener, which forwards every store callback to this module.
 * Purchase starts a store purchase, and ProcessPurchase answers Pending and starts
 * ServerPaymentRequest. That coroutine posts the receipt with an MD5 hash, parses the JSON reply
 * and, on success or a known code, confirms the purchase through SetTransactionAsFinished. The
 * store controller, the extensions and the items are static, so every instance shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using System.Linq;
using Alvario.Crypto;
using Alvario.Modules.Core;

namespace Alvario.Modules.Payment
{
    public class PaymentModule : MonoBehaviour, IPaymentModule
    {
        /// <summary>
        /// Static, so once any instance has received OnInitialized, IsInitialized stays true for
        /// every instance and across scene loads; Dispose does not clear it.
        /// </summary>
        protected static IStoreController MyStoreController;

        protected static IExtensionProvider MyStoreExtensionProvider;

        /// <summary>
        /// Static copy made by SetPaymentItems; the first entry is the reference item for
        /// GetPricePerPremium and GetLocalizedCurrencySymbol.
        /// </summary>
        protected static List<PaymentItem> PaymentItems;

        /// <summary>
        /// Watchdog started by Initialize. OnInitialized, OnInitializeFailed or a new Initialize
        /// call stops and clears it; a pause only stops it.
        /// </summary>
        protected IEnumerator CheckInitializedCoroutine;

        /// <summary>
        /// only for android with iap adapter - defines which store is using iap adpter
        /// </summary>
        protected UnityEngine.Purchasing.AndroidStore CurrentAndroidStore;

        /// <summary>
        /// Holds the server validation coroutine created in ProcessPurchase; RequestIsPending
        /// reports whether it is set.
        /// </summary>
        protected IEnumerator CurrentPaymentCoroutine;

        /// <summary>
        /// our game id is needed for validation
        /// </summary>
        protected int GameId;

        /// <summary>
        /// Created in OnRegister and passed to UnityPurchasing.Initialize; it forwards store
        /// callbacks to this module's private handlers.
        /// </summary>
        protected StoreListener Listener;

        /// <summary>
        /// our player id is needed for validation
        /// </summary>
        protected long PlayerId;

        /// <summary>
        /// Set when Purchase starts a store purchase, cleared on failure or in
        /// SetTransactionAsFinished. While it is set, Purchase refuses to start another purchase
        /// and ProcessPurchase raises OnPurchase.
        /// </summary>
        protected UnityEngine.Purchasing.Product ProductPurchaseInProgress;

        /// <summary>
        /// Last product that ProcessPurchase saw while no purchase started by Purchase was running;
        /// used to drop repeated callbacks for the same transaction id.
        /// </summary>
        protected UnityEngine.Purchasing.Product ProductPendingInProgress;

        /// <summary>
        /// our server's url used for validation
        /// </summary>
        protected string ServerUrl;

        /// <summary>
        /// Filled with StandardPurchasingModule.Instance() on the first Initialize; a value
        /// assigned before that call is used instead.
        /// </summary>
        protected IPurchasingModule PurchasingModule;

        /// <summary>
        /// our server id is needed for validation - default=1
        /// </summary>
        protected int ServerId = 1;

        /// <summary>
        /// Part of the MD5 input built in BuildParams, so changing it changes every request hash.
        /// </summary>
        protected string SecretKey
        {
            get { return "YOUR_SECRET_KEY"; }
        }

        /// <summary>
        /// Numeric code sent to the server and mixed into the hash. It is chosen by runtime
        /// platform and, on Android, by CurrentAndroidStore; platforms not listed give -1.
        /// </summary>
        protected int PaymentMethod
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                        return 64;
                    case RuntimePlatform.OSXPlayer:
                        return 64;
                    case RuntimePlatform.WindowsPlayer:
                        return 64;
                    case RuntimePlatform.WindowsEditor:
                        return 71;
                    case RuntimePlatform.IPhonePlayer:
                        return 64;
                    case RuntimePlatform.Android:
                        // GooglePlay and NotSpecified map to 71 and AmazonAppStore to 88.
                        // SamsungApps and CloudMoolah throw NotImplementedException and any other
                        // value throws ArgumentOutOfRangeException, and such an exception escapes
                        // from BuildParams, which reads this property.
                        switch (CurrentAndroidStore)
                        {
                            case UnityEngine.Purchasing.AndroidStore.GooglePlay: // google play
                                return 71;
                            case UnityEngine.Purchasing.AndroidStore.AmazonAppStore: // amazon shop
                                return 88;
                            case UnityEngine.Purchasing.AndroidStore.SamsungApps: // samsung iap
                                throw new NotImplementedException("Store not yet supported!");
                            case UnityEngine.Purchasing.AndroidStore.CloudMoolah: // china cloudmoolah
                                throw new NotImplementedException("Store not yet supported!");
                            case UnityEngine.Purchasing.AndroidStore.NotSpecified: // we use google play
                                return 71;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    case RuntimePlatform.LinuxPlayer:
                        return 71;
                    case RuntimePlatform.WebGLPlayer:
                        return 71;
                    default:
                        return -1;
                }
            }
        }

        #region IModule implementation

        /// <summary>
        /// True once ProcessPurchase has stored a server request coroutine.
        /// </summary>
        public virtual bool RequestIsPending
        {
            get { return (CurrentPaymentCoroutine != null); }
        }


        /// <summary>
        /// Creates the listener that Initialize hands to UnityPurchasing, so this must run before
        /// Initialize.
        /// </summary>
        public void OnRegister()
        {
            Listener = new StoreListener(this);
        }

        public void OnGameInitialized()
        {
        }

        /// <summary>
        /// Drops the listener and every event subscriber; the static controller, extensions and
        /// items are kept, so IsInitialized does not change.
        /// </summary>
        public virtual void Dispose()
        {
            Listener = null;
            OnError = null;
            OnPaymentInitialized = null;
            OnPaymentSuccessfully = null;
            OnProductRestored = null;
            OnPurchase = null;
            OnUserCanceled = null;
        }

        #endregion //IModule implementation

        #region IPaymentModule implementation

        /// <summary>
        /// Raised only after the server accepts a purchase and the purchase has been confirmed to
        /// the store.
        /// </summary>
        public event PaymentPurchaseCallback OnPaymentSuccessfully;

        /// <summary>
        /// restored products purchases (non consumables (lifetime purchases) or subscriptions)
        /// </summary>
        public event PaymentPurchaseCallback OnProductRestored;

        public event PaymentCallback OnUserCanceled;

        /// <summary>
        /// Both values come from OnInitialized and, being static, may have been set by an earlier
        /// instance.
        /// </summary>
        public virtual bool IsInitialized
        {
            get { return MyStoreController != null && MyStoreExtensionProvider != null; }
        }

        public virtual void Initialize()
        {
            Debug.Log("Initializing..");

            // Stops a watchdog left over from an earlier call, so only one timer runs.
            if (CheckInitializedCoroutine != null)
            {
                StopCoroutine(CheckInitializedCoroutine);
                CheckInitializedCoroutine = null;
            }

            // Raises the event synchronously and builds no new configuration or second
            // UnityPurchasing initialization.
            if (IsInitialized)
            {
                if (OnPaymentInitialized != null)
                {
                    OnPaymentInitialized();
                }
                return;
            }


            // With no items there is nothing to register, so OnError is raised and no watchdog is
            // started.
            if (PaymentItems == null || PaymentItems.Count <= 0)
            {
                Debug.LogWarning("No payment config!");
                if (OnError != null)
                {
                    OnError("No payment config!");
                }
                return;
            }


            if (PurchasingModule == null)
            {
                PurchasingModule = StandardPurchasingModule.Instance();
            }

            var builder = ConfigurationBuilder.Instance(PurchasingModule);
            // Items with a null or empty PackageId are skipped; the others are added with their
            // Type.
            foreach (var paymentItem in PaymentItems)
            {
                if (string.IsNullOrEmpty(paymentItem.PackageId))
                {
                    continue;
                }
                builder.AddProduct(paymentItem.PackageId, paymentItem.Type);
            }

            // Started before UnityPurchasing.Initialize, so a store that does not answer within
            // about 10 seconds of frame time is reported through OnInitializeFailed.
            CheckInitializedCoroutine = CheckIfInitializingFailed();
            StartCoroutine(CheckInitializedCoroutine);

            try
            {
                // Only exceptions thrown synchronously here reach this catch; failures reported
                // later by the store arrive through OnInitializeFailed.
                UnityPurchasing.Initialize(Listener, builder);
            }
            catch (Exception e)
            {
                if (OnError != null)
                {
                    OnError(e.Message);
                }
            }
        }

        /// <summary>
        /// set the payment items (sorted descending by value/price!)
        /// </summary>
        /// <param name="items"></param>
        public virtual void SetPaymentItems(ICollection<PaymentItem> items)
        {
            // Copies the collection into a new static list, so later changes to the caller's
            // collection are not seen; a null argument makes ToList throw.
            PaymentItems = items.ToList();
        }

        /// <summary>
        /// get all currently set payment items
        /// </summary>
        /// <returns></returns>
        public virtual List<PaymentItem> GetPaymentItems()
        {
            // Only logs when not initialized; the list, which may be null, is still returned.
            if (!IsInitialized)
            {
                Debug.LogWarning("Payment not yet initialized");
            }

            return PaymentItems;
        }

        /// <summary>
        /// get payment product description
        /// </summary>
        /// <param name="packageId">aka PackageId</param>
        /// <returns></returns>
        public virtual Product GetProduct(string packageId)
        {
            // Throws before initialization because MyStoreController is still null; an unknown id
            // gives null.
            return MyStoreController.products.WithID(packageId);
        }

        /// <summary>
        /// Callculates the price point of one premium unit
        /// </summary>
        /// <returns>0 - payment not yet initialized or payment items were not set; >0 the price point</returns>
        [Obsolete]
        public virtual float GetPricePerCoin()
        {
            // Returns the same value as GetPricePerPremium.
            return GetPricePerPremium();
        }

        /// <summary>
        /// Callculates the price point of one premium unit
        /// </summary>
        /// <returns></returns>
        public virtual float GetPricePerPremium()
        {
            // Returns 0 when not initialized, when no items are set or when the first item's
            // product is unknown.
            var product = GetFirstPaymentItem();
            if (product == null)
            {
                return 0;
            }
            // Divides the first product's localized price by the first item's Value and rounds to
            // two places; for example, a price of 1.99 and a Value of 20 give 0.0995, rounded to
            // 0.10.
            var pricePerCoin = product.metadata.localizedPrice / PaymentItems[0].Value;

            return (float)Math.Round(pricePerCoin, 2);
        }

        /// <summary>
        /// Price of one unit of IngameCurrency for the given item, not rounded. It returns 0 when
        /// the product is unknown, and GetProduct throws before initialization.
        /// </summary>
        public decimal GetPricePerIngameUnit(PaymentItem refItem)
        {
            var product = GetProduct(refItem.PackageId);
            if (product == null)
            {
                return 0;
            }
            // Example: a price of 4.99 with IngameCurrency 500 gives 0.00998.
            var pricePerCoin = product.metadata.localizedPrice / refItem.IngameCurrency;
            return pricePerCoin;
        }

        public decimal GetPricePer100IngameUnit(PaymentItem refItem)
        {
            var product = GetProduct(refItem.PackageId);
            if (product == null)
            {
                return 0;
            }

            // Dividing by IngameCurrency times 0.01 gives the price of 100 units; 4.99 with 500
            // units gives 4.99 / 5 = 0.998.
            var pricePerCoin = product.metadata.localizedPrice / (((decimal)refItem.IngameCurrency) * 0.01m);
            return pricePerCoin;
        }

        /// <summary>
        /// Only starts the store purchase; the result arrives later through ProcessPurchase or
        /// OnPurchaseFailed. Every failure here is logged and none is raised through OnError.
        /// </summary>
        public virtual void Purchase(string packageId)
        {
            try
            {
                if (!IsInitialized)
                {
                    Debug.LogError("Purchasing item '" + packageId + "' failed! Purchasing not yet initialized!");
                    return;
                }

                // The server request needs PlayerId, so a zero id stops the purchase here; the
                // exception is caught below and only logged.
                if (PlayerId == 0)
                {
                    throw new InvalidOperationException("Player ID was not set! Check the module documentation for further informations!");
                }

                // A purchase is already running! Don't start a new one!
                if (ProductPurchaseInProgress != null)
                {
                    Debug.LogError("A purchase is already in process!");
                    return;
                }

                // Lookup the product
                var product = MyStoreController.products.WithID(packageId);

                // If the lookup finds the product and it is available to purchase, attempt purchase
                if (product != null && product.availableToPurchase)
                {
                    // Marked before InitiatePurchase, so a second Purchase call during the store
                    // dialog is refused until OnPurchaseFailed or SetTransactionAsFinished clears
                    // it.
                    ProductPurchaseInProgress = product;

                    Debug.Log(string.Format("Purchasing product asynchronously: '{0}'", product.definition.id));
                    MyStoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.LogError("Purchasing item '" + packageId + "' failed! Product not available!");
                }

            }
            catch (Exception ex)
            {
                Debug.LogError("Purchasing item '" + packageId + "' failed! Error: " + ex);
            }
        }

        public virtual void RestorePurchases()
        {
            if (!IsInitialized)
            {
                // Not initialized.
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // Only iPhone and macOS players restore; any restored product then reaches
            // ProcessPurchase like a new purchase.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = MyStoreExtensionProvider.GetExtension<IAppleExtensions>();

                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((bool result) =>
                {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then no purchases
                    // are available to be restored.
                    Debug.Log("RestorePurchases continuing: " + result +
                    ". If no further messages, no purchases available to restore.");
                });
            }
            else
            {
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        /// <summary>
        /// warning -> use this only if the user is validated (your user login process)
        /// </summary>
        /// <param name="playerId"></param>
        public virtual void SetPlayerId(long playerId)
        {
            // Also stored in PlayerPrefs under Payment_PlayerId; this class never reads that value
            // back.
            PlayerId = playerId;

            // track current player id
            PlayerPrefs.SetString("Payment_PlayerId", PlayerId.ToString());
        }

        public void SetPaymentUrl(string url)
        {
            // BuildParams checks this URL for mobilepay.php to choose between two sets of form
            // field names.
            ServerUrl = url;
        }

        /// <summary>
        /// use this method to set the android store before the initialize method is called (android only)
        /// </summary>
        /// <param name="store">can be 'GooglePlay', 'SamsungApps', 'AmazonAppStore', 'CloudMoolah' or 'NotSpecified'</param>
        public void SetAndroidStore(UnityEngine.Purchasing.AndroidStore store)
        {
            // Only PaymentMethod reads this, each time a server request is built.
            CurrentAndroidStore = store;
        }

        public virtual void SetGameId(int id)
        {
            GameId = id;
        }

        public virtual void SetServerId(int id)
        {
            ServerId = id;
        }

        /// <summary>
        /// Uses the currency code of the first item's product; returns an empty string when
        /// GetFirstPaymentItem finds nothing.
        /// </summary>
        public virtual string GetLocalizedCurrencySymbol()
        {
            var product = GetFirstPaymentItem();

            if (product == null)
            {
                return string.Empty;
            }

            return CurrencyList.GetSymbol(product.metadata.isoCurrencyCode);
        }

        /// <summary>
        /// Completes a purchase that ProcessPurchase left Pending. It confirms the purchase to the
        /// store, reports it to Unity Analytics under PlayerId and clears the in-progress product
        /// so Purchase can run again.
        /// </summary>
        public void SetTransactionAsFinished(Product product)
        {
            // Confirm that the product has been purchased.
            MyStoreController.ConfirmPendingPurchase(product);

            // link payment to player
            Analytics.SetUserId(PlayerId.ToString());

            // Uniy Analytics Transactions
            Analytics.Transaction(product.definition.id, product.metadata.localizedPrice,
                    product.metadata.isoCurrencyCode);

            ProductPurchaseInProgress = null;
        }

        #endregion //IPaymentModule implementation

        #region Callbacks

        /// <summary>
        /// Raised for initialization failures, for failed purchases other than user cancellation
        /// and for server or network failures; failures inside Purchase itself are only logged.
        /// </summary>
        public event PaymentErrorCallback OnError;

        /// <summary>
        /// triggered when the user purchased something
        /// </summary>
        public event PaymentPurchaseCallback OnPurchase;

        /// <summary>
        /// triggered when the module is set as initialized 
        /// </summary>
        public event PaymentCallback OnPaymentInitialized;

        #endregion //Callbacks

        #region Protected or private methods

        /// <summary>
        /// Reached both from the store listener and from the watchdog timeout; it stops the
        /// watchdog and passes the name of the reason to OnError.
        /// </summary>
        protected virtual void OnInitializeFailed(InitializationFailureReason error)
        {
            if (CheckInitializedCoroutine != null)
            {
                StopCoroutine(CheckInitializedCoroutine);
                CheckInitializedCoroutine = null;
            }

            Debug.LogWarning(Enum.GetName(typeof(InitializationFailureReason), error));
            if (OnError != null)
            {
                OnError(Enum.GetName(typeof(InitializationFailureReason), error));
            }
        }

        private void OnPurchaseFailed(UnityEngine.Purchasing.Product product,
                    PurchaseFailureReason reason)
        {
            // Clears the in-progress product first so a new purchase can start. User cancellation
            // goes to OnUserCanceled; every other reason goes to OnError with the product id.
            Debug.Log("Purchase failed. Reason " + reason.ToString("g"));
            ProductPurchaseInProgress = null;
            if (reason == PurchaseFailureReason.UserCancelled)
            {
                if (OnUserCanceled != null)
                {
                    OnUserCanceled();
                }
            }
            else
            {
                if (OnError != null)
                {
                    OnError(reason.ToString("g") + " \nProductID was: " + product.definition.id);
                }
            }
        }

        /// <summary>
        /// ProcessPurchase hasd been seen called multiple times for one Purchase, see http://forum.unity3d.com/threads/iap-received-one-purchase-4-times.341550/
        /// </summary>
        /// <returns> Will marked as pending if the purchase wasn't handed over to our server</returns>
        private PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Every path returns Pending, so the store keeps the transaction until
            // SetTransactionAsFinished confirms it after server validation.
            try
            {
                //don't purchase more than once at the same time.
                if (ProductPurchaseInProgress == null)
                {
                    // Applies only when no purchase was started through Purchase, such as a
                    // restored or earlier unconfirmed transaction. A second callback with the same
                    // transaction id, compared case-insensitively, is then dropped.
                    if (ProductPendingInProgress != null &&
                        string.Equals(ProductPendingInProgress.transactionID, e.purchasedProduct.transactionID,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.LogWarning("Duplicate pendings");
                        return PurchaseProcessingResult.Pending;
                    }
                    ProductPendingInProgress = e.purchasedProduct;
                }

                Debug.Log("Purchase in progress " + e.purchasedProduct.transactionID);

                if (e.purchasedProduct == null)
                {
                    if (OnError != null)
                    {
                        OnError("Product purchase failed! Please contact our support team.");
                    }
                    return PurchaseProcessingResult.Pending;
                }

                // A consumable product has been purchased by this user.
                if (e.purchasedProduct != null && e.purchasedProduct.definition != null && e.purchasedProduct.definition.id.Length > 0 && e.purchasedProduct.receipt.Length > 0)
                {
                    // The coroutine is created only when the product has a non-empty id and
                    // receipt; its body, including the PlayerId check, runs only when
                    // StartCoroutine advances it.
                    CurrentPaymentCoroutine = ServerPaymentRequest(e.purchasedProduct, e.purchasedProduct.receipt);
                }

                if (CurrentPaymentCoroutine == null)
                {
                    if (OnError != null)
                    {
                        OnError("Product purchase failed! Please contact our support team.");
                    }
                    return PurchaseProcessingResult.Pending;
                }

                // Validation runs across frames; Pending is returned below before the server
                // answers.
                StartCoroutine(CurrentPaymentCoroutine);

                // OnPurchase fires only for purchases started through Purchase, not for restored
                // or earlier unconfirmed transactions.
                if (OnPurchase != null && ProductPurchaseInProgress != null)
                {
                    OnPurchase(e.purchasedProduct);
                }

                return PurchaseProcessingResult.Pending;
            }
            catch (Exception ex)
            {
                // Any exception is logged and the purchase stays unconfirmed in the store.
                Debug.LogWarning(ex);
                return PurchaseProcessingResult.Pending;
            }
        }

        #endregion

        /// <summary>
        /// Adapter handed to UnityPurchasing; it forwards each IStoreListener callback to the
        /// owning module, including its private handlers.
        /// </summary>
        protected class StoreListener : IStoreListener
        {
            /// <summary>
            /// our private reference
            /// </summary>
            private readonly PaymentModule _paymentModule;

            /// <summary>
            /// constructor required to inside reference
            /// </summary>
            /// <param name="pm"></param>
            public StoreListener(PaymentModule pm)
            {
                _paymentModule = pm;
            }

            public virtual void OnInitializeFailed(InitializationFailureReason error)
            {
                _paymentModule.OnInitializeFailed(error);
            }

            public virtual PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
            {
                return _paymentModule.ProcessPurchase(e);
            }

            public virtual void OnPurchaseFailed(UnityEngine.Purchasing.Product i, PurchaseFailureReason p)
            {
                _paymentModule.OnPurchaseFailed(i, p);
            }

            public virtual void OnInitialized(IStoreController controller, IExtensionProvider extensions)
            {
                _paymentModule.OnInitialized(controller, extensions);
            }
        }

        #region PaymentModule overidable methods
        /// <summary>
        /// Ignores a second initialization. Otherwise it stores the controller and extensions
        /// statically, stops the watchdog and raises OnPaymentInitialized.
        /// </summary>
        public virtual void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            if (IsInitialized)
            {
                return;
            }

            MyStoreController = controller;
            MyStoreExtensionProvider = extensions;

            if (CheckInitializedCoroutine != null)
            {
                StopCoroutine(CheckInitializedCoroutine);
                CheckInitializedCoroutine = null;
            }

            Debug.Log("Payment successfully initialized. Controller: " + controller + ", Extensions: " + extensions);

            if (OnPaymentInitialized != null)
            {
                OnPaymentInitialized();
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Finds the store product of the first configured item. It returns null when not
        /// initialized, when no items exist or when the id is unknown, logging a warning in the
        /// first and last cases.
        /// </summary>
        protected virtual Product GetFirstPaymentItem()
        {
            if (!IsInitialized)
            {
                Debug.LogWarning("Payment not initialzed yet! Cannot return price per coin");
                return null;
            }

            if (PaymentItems == null || PaymentItems.Count == 0)
            {
                return null;
            }

            var product = GetProduct(PaymentItems[0].PackageId);
            if (product == null)
            {
                Debug.LogWarning("Product with id " + PaymentItems[0].PackageId + " not found! Cannot return price per coin");
                return null;
            }

            return product;
        }

        protected virtual void OnApplicationPause()
        {
            // Stops the watchdog without clearing the field, so no timeout failure is reported
            // after a pause.
            if (CheckInitializedCoroutine != null)
            {
                StopCoroutine(CheckInitializedCoroutine);
            }
        }

        /// <summary>
        /// Checks IsInitialized at the end of every frame and adds Time.deltaTime. After 10 seconds
        /// without initialization it reports AppNotKnown; because deltaTime follows Time.timeScale,
        /// a time scale of 0 keeps the timer from advancing.
        /// </summary>
        protected virtual IEnumerator CheckIfInitializingFailed()
        {
            float timer = 0.0f;
            while (timer < 10.0f)
            {
                if (IsInitialized)
                {
                    yield break;
                }
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            OnInitializeFailed(InitializationFailureReason.AppNotKnown);
        }

        protected string FormToString(WWWForm form)
        {
            // Decodes the form bytes as ASCII, only for log output.
            return Encoding.ASCII.GetString(form.data);
        }

        /// <summary>
        /// Builds the POST form with user, game, server, hash, a receipt_id and the store receipt
        /// as request, plus country, product id and payment method fields.
        /// </summary>
        protected WWWForm BuildParams(UnityEngine.Purchasing.Product product, string shopReceipt)
        {
            // A new random value for each call, so the same purchase gets a different hash every
            // time the form is built.
            var receiptId = CryptoHelper.GetRandomString(16);
            // The values are joined without separators in this exact order after a fixed salt
            // string; any change to the order or formatting changes the MD5 hash.
            var concatString = "YOUR_HASH_SALT" + SecretKey + PlayerId + GameId + "de" + ServerId + PaymentMethod + product.definition.id + receiptId;
            var hash = CryptoHelper.CreateMD5(concatString);

            var form = new WWWForm();
            form.AddField("user", PlayerId.ToString());
            form.AddField("game", GameId);
            form.AddField("server", ServerId);
            form.AddField("hash", hash);
            form.AddField("receipt_id", receiptId);
            form.AddField("request", shopReceipt);

            // differenz between old and new payment url is thename of the fields to submit
            if (ServerUrl.Contains("mobilepay.php"))
            {
                form.AddField("land", "de");
                form.AddField("packid", product.definition.id);
                form.AddField("payart", PaymentMethod);
            }
            else
            {
                form.AddField("country", "de");
                form.AddField("packageId", product.definition.id);
                form.AddField("payMethod", PaymentMethod);
            }

            return form;
        }

        protected virtual IEnumerator ServerPaymentRequest(UnityEngine.Purchasing.Product product, string shopReceipt)
        {
            // Thrown on the first step of the coroutine, so no request is sent without a player
            // id.
            if (PlayerId == 0)
            {
                throw new Exception("Player Id may not be 0!");
            }

            var packageId = product.definition.id;
            WWWForm form = BuildParams(product, shopReceipt);

            // Trace: try 1 fails, so currentTry becomes 2, a 5-second wait follows and the loop
            // repeats because 2 < 3; when try 2 fails, currentTry becomes 3 and the loop ends, so
            // at most two posts are sent.
            var currentTry = 1;
            UnityWebRequest www;
            do
            {
                // A new request is created for each try because a UnityWebRequest can be sent only
                // once.
                www = UnityWebRequest.Post(ServerUrl, form);
                www.useHttpContinue = false;
                www.chunkedTransfer = false;
             
                Debug.Log(string.Format("Contacting Alvario payment server because of purchase with id {1}...try #{0}", currentTry, product.transactionID));
                yield return www.Send();

                // Success means no error string and neither an HTTP error nor a network error.
                if (www.error == null && !www.isHttpError && !www.isNetworkError)
                {
                    break;
                }

                Debug.LogError("Got a WWW error (" + www.error + ") when contacting Alvario payment server. Params: " + FormToString(form));

                currentTry++;

                yield return new WaitForSeconds(5);

                if (!string.IsNullOrEmpty(www.downloadHandler.text) &&
                    www.error == null && !www.isHttpError && !www.isNetworkError)
                {
                    break;
                }
            } while (currentTry < 3);

            Debug.Log("Alvario payment server response was: " + www.downloadHandler.text);

            // Only the last attempt decides the outcome; on failure the purchase stays unconfirmed
            // in the store and only OnError is raised.
            if (www.error != null || www.isHttpError || www.isNetworkError)
            {
                Debug.LogError("Giving up. Got a WWW error (" + www.error + ") when contacting Alvario payment server. Package for player " + PlayerId + " was " + packageId + ". Tried it " + currentTry + " times.");
                if (OnError != null)
                {
                    OnError("Giving up. Got a WWW error (" + www.error + ") when contacting Alvario payment server. Package for player " + PlayerId + " was " + packageId + ". Tried it " + currentTry + " times.");
                }
            }
            else // seems allright
            {
                try
                {
                    // JsonUtility fills Result, ErrorCode and Message by field name. A body that
                    // is not JSON throws and lands in the catch, where a plain ok body still
                    // counts as success.
                    var res = JsonUtility.FromJson<ServerResponse>(www.downloadHandler.text);

                    if (res == null)
                    {
                        throw new NullReferenceException();
                    }

                    // valid payment and no errors!
                    if (string.Equals(res.Result, "OK", StringComparison.OrdinalIgnoreCase))
                    {
                        // Confirms the purchase and raises OnPaymentSuccessfully.
                        OnServerOk(product);
                    }

                    // P-M-1 - exiting transaction found || P-M-3 - transaction was stored at alvario API
                    else if (
                        string.Equals("P-M-1", res.ErrorCode, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals("P-M-3", res.ErrorCode, StringComparison.OrdinalIgnoreCase))
                    {

                        Debug.LogWarning(string.Format("User already purchased item with transactionId {0}",
                            product.transactionID));
                        // Known transactions are confirmed so the store stops holding them;
                        // products that are not consumable also raise OnProductRestored, but no
                        // such product raises OnPaymentSuccessfully.
                        SetTransactionAsFinished(product);

                        if (product.definition.type != ProductType.Consumable)
                        {
                            if (OnProductRestored != null)
                            {
                                OnProductRestored(product);
                            }
                        }
                    }

                    // P-MA-4: transactionID is wrong -> force finish transactions
                    else if (string.Equals("P-MA-4", res.ErrorCode, StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.LogErrorFormat("TransactionID is wrong. Client is forced to finish this purchase. TransactionID: {0}", product.transactionID);
                        // Confirmed despite the error, then reported through OnError with the
                        // server message.
                        SetTransactionAsFinished(product);
                        OnServerError(product, res.Message);
                    }

                    // anything else
                    else
                    {
                        // Any other reply leaves the purchase Pending in the store and only raises
                        // OnError.
                        OnServerError(product, res.Message);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Exception was thrown " + e);

                    // Case-sensitive: only the exact body ok counts as success here, unlike the
                    // case-insensitive OK check on Result.
                    if (string.Equals(www.downloadHandler.text, "ok"))
                    {
                        OnServerOk(product);
                    }
                    else
                    {
                        OnServerError(product, www.downloadHandler.text);
                    }
                }
            }
        }

        #endregion

        #region new server methods

        /// <summary>
        /// Shared success path: confirms the pending purchase, then notifies subscribers.
        /// </summary>
        protected void OnServerOk(UnityEngine.Purchasing.Product product)
        {
            Debug.Log("Payment server says that the purchase was successful.");
            SetTransactionAsFinished(product);

            if (OnPaymentSuccessfully != null)
            {
                OnPaymentSuccessfully(product);
            }
        }

        /// <summary>
        /// Only reports the error and never confirms the purchase; callers that need confirmation
        /// call SetTransactionAsFinished themselves first.
        /// </summary>
        protected void OnServerError(UnityEngine.Purchasing.Product product, string message)
        {
            Debug.LogError("Payment server responded with an error mesage: " + message);
            if (OnError != null)
            {
                OnError("Payment server responded with an error mesage: " + message);
            }
        }

        #endregion //new server methods
    }

    /// <summary>
    /// Shape of the server's JSON reply as JsonUtility reads it; public fields are matched by name,
    /// so the keys must be Message, ErrorCode and Result.
    /// </summary>
    [Serializable]
    public class ServerResponse
    {
        [SerializeField] public string Message;
        [SerializeField] public string ErrorCode;
        [SerializeField] public string Result;
    }
}
