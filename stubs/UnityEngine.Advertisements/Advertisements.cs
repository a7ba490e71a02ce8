// Stand-in for Unity Ads: the namespace UnityEngine.Advertisements, which src/ imports without using any of its types.
namespace UnityEngine.Advertisements
{
}
