/*
 * Exposes the skeleton component that an object refers to.
 */
using UnityEngine;

namespace Spine.Unity {
public interface IHasSkeletonComponent {
	ISkeletonComponent SkeletonComponent { get; }
}
}
