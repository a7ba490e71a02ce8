// Stand-in for Unity IAP: IExtensionProvider (store-specific extensions).
namespace UnityEngine.Purchasing
{
    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }
}
