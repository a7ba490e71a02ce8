// Stand-in for Unity IAP: IPurchasingModule (a store module handed to ConfigurationBuilder).
namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}
