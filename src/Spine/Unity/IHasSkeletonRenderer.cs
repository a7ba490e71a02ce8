/*
 * Exposes the skeleton renderer that an object refers to.
 */
using UnityEngine;

namespace Spine.Unity {
public interface IHasSkeletonRenderer {
	SkeletonRenderer SkeletonRenderer { get; }
}
}
