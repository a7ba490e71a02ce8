/*
 * Exposes the skeleton data asset that an object uses.
 */
using UnityEngine;

namespace Spine.Unity {
public interface IHasSkeletonDataAsset {
	SkeletonDataAsset SkeletonDataAsset { get; }
}
}
