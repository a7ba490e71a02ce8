using UnityEngine.Purchasing;

namespace Alvario.Modules.Payment
{
    /// <summary>
    /// Callback of the payment module with the purchased product.
    /// </summary>
    public delegate void PaymentPurchaseCallback(Product product);
}
