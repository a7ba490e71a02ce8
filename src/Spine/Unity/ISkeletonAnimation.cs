/*
 * Lets code subscribe to bone-update hooks and read the skeleton without depending on a concrete
 * animation component. Each hook passes the component itself to its handlers, so one handler can
 * serve several components.
 */
using UnityEngine;

namespace Spine.Unity {

/// <summary>
/// Handlers receive the raising component and can read Skeleton from it to change bones.
/// </summary>
public delegate void UpdateBonesDelegate (ISkeletonAnimation animated);

/// <summary>
/// The Skeleton Animation interface allows multiple-implementation swapping between UpdateLocal/UpdateWorld/UpdateComplete.
/// For example, when deciding between pose and keyframe animation.</summary>
public interface ISkeletonAnimation {
	/// <summary>Occurs after the animations are applied and before world space values are resolved.
	/// Use this callback when you want to set bone local values.</summary>
	event UpdateBonesDelegate UpdateLocal;

	/// <summary>Occurs after the Skeleton's bone world space values are resolved (including all constraints), but before the Skeleton has updated its transforms and rendered the Mesh.
	/// Use this callback when you want to set bone world values, and let those values constrain the skeleton within Unity's Update loop.</summary>
	event UpdateBonesDelegate UpdateWorld;

	/// <summary>Occurs after the Skeleton's bone world space values are resolved (including all constraints), but before the Skeleton has updated its transforms and rendered the Mesh.
	/// This callback can be used when you need to perform post-processing after the Skeleton has been posed.</summary>
	event UpdateBonesDelegate UpdateComplete;
	/// <summary>
	/// The skeleton the hooks operate on; its bones are what handlers change.
	/// </summary>
	Skeleton Skeleton { get; }
}
}
