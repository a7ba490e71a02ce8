using System;
using System.Collections.Generic;

using UnityEngine.Purchasing;

using Alvario.Modules.Core;

namespace Alvario.Modules.Payment
{
    /// <summary>
    /// Interface for the payment module to realize payments of with real money.
    /// </summary>
    public interface IPaymentModule : IModule
    {
        /// <summary>
        /// Occurs when a purchase raises an error.
        /// </summary>
        event PaymentErrorCallback OnError;

        /// <summary>
        /// Occurs when a purchase is made.
        /// </summary>
        event PaymentPurchaseCallback OnPurchase;

        /// <summary>
        /// This will be called when the module has been completely initialized.
        /// </summary>
        event PaymentCallback OnPaymentInitialized;

        /// <summary>
        /// This will be called when an in-app purchase was successfull. It receives
        /// the id of the purchased item.
        /// </summary>
        event PaymentPurchaseCallback OnPaymentSuccessfully;

        /// <summary>
        /// Occurs, when a purchase is restored.
        /// </summary>
        event PaymentPurchaseCallback OnProductRestored;

        /// <summary>
        /// Occurs when a purchase is canceled by user.
        /// </summary>
        event PaymentCallback OnUserCanceled;

        /// <summary>
        /// Indicates, whether this Module is initialized and usable.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Initialize the Payment Module.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Sets the payment items.
        /// </summary>
        /// <param name="items">Items.</param>
        void SetPaymentItems(ICollection<PaymentItem> items);

        /// <summary>
        /// Gets the payment items. These items are the ones, which are buyable. The user can choose
        /// between those.
        /// </summary>
        /// <returns>The payment items.</returns>
        List<PaymentItem> GetPaymentItems();

        /// <summary>
        /// Gets a product.
        /// </summary>
        /// <returns>The product.</returns>
        /// <param name="packageId">Package identifier.</param>
        Product GetProduct(string packageId);

        /// <summary>
        /// Gets the price per premium. This will return the price just for one coin
        /// in money.
        /// </summary>
        /// <returns>The price per premium.</returns>
        [Obsolete("Use GetPricePerPremium instead")]
        float GetPricePerCoin();

        /// <summary>
        /// Gets the price per premium. This will return the price just for one coin
        /// in money.
        /// </summary>
        /// <returns>The price per premium.</returns>
        float GetPricePerPremium();

        /// <summary>
        /// This will return the price of one igu of the given item.
        /// </summary>
        /// <remarks>The return value is a decimal. Therefore it might be cut to get a proper value.</remarks>
        /// <param name="refItem">Ref item.</param>
        /// <returns>The price per ingame unit.</returns>
        decimal GetPricePerIngameUnit(PaymentItem refItem);

        /// <summary>
        /// This will return the price of 100 igus of a package. The return value
        /// will be properly cut and exact.
        /// </summary>
        /// <returns>The price per 100 ingame units.</returns>
        /// <param name="refItem">Ref item.</param>
        decimal GetPricePer100IngameUnit(PaymentItem refItem);

        /// <summary>
        /// This will initializes a real payment for the specified package.
        /// </summary>
        /// <param name="packageId">Package identifier.</param>
        void Purchase(string packageId);

        /// <summary>
        /// Restores the purchases.
        /// </summary>
        void RestorePurchases();

        /// <summary>
        /// Sets the player identifier.
        /// </summary>
        /// <param name="playerId">Player identifier.</param>
        void SetPlayerId(long playerId);

        /// <summary>
        /// Sets the payment URL.
        /// </summary>
        /// <param name="url">URL.</param>
        void SetPaymentUrl(string url);

        /// <summary>
        /// Sets the android store.
        /// </summary>
        /// <param name="store">Store.</param>
        void SetAndroidStore(AndroidStore store);

        /// <summary>
        /// Sets the game identifier.
        /// </summary>
        /// <param name="id">Identifier.</param>
        void SetGameId(int id);

        /// <summary>
        /// Sets the server identifier.
        /// </summary>
        /// <param name="id">Identifier.</param>
        void SetServerId(int id);

        /// <summary>
        /// Gets the localized currency symbol.
        /// </summary>
        /// <returns>The localized currency symbol.</returns>
        string GetLocalizedCurrencySymbol();

        /// <summary>
        /// Sets the transaction as finished. The google play purchase cache has to be
        /// cleared after the purchase has been completed and the purchased items are
        /// given to the player.
        /// Therefor call this method after givin the purchased items to the player.
        /// </summary>
        /// <param name="e">The event that contains the purchased product.</param>
        void SetTransactionAsFinished(Product e);
    }
}
