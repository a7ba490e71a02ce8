/*
 * Gives a component's skeleton together with its skeleton data asset.
 */
using UnityEngine;

namespace Spine.Unity {
public interface ISkeletonComponent {
	SkeletonDataAsset SkeletonDataAsset { get; }
	Skeleton Skeleton { get; }
}
}
