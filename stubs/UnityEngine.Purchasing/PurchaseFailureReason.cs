// Stand-in for Unity IAP: PurchaseFailureReason.
namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        UserCancelled
    }
}
