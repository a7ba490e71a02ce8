// Stand-in for the Unity engine: AnimatorStateInfo (which state an Animator layer is in).
namespace UnityEngine
{
}
