// Stand-in for the Unity social API: the namespaces UnityEngine.SocialPlatforms and .GameCenter, which src/ imports
// without using any of their types.
namespace UnityEngine.SocialPlatforms
{
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
}
