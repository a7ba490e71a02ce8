// Stand-in for Unity IAP: AndroidStore.
namespace UnityEngine.Purchasing
{
    public enum AndroidStore
    {
        GooglePlay,
        AmazonAppStore,
        CloudMoolah,
        SamsungApps,
        NotSpecified
    }
}
