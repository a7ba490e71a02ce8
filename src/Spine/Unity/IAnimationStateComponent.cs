/*
 * Exposes the Spine animation state held by a component.
 */
using UnityEngine;

namespace Spine.Unity {
public interface IAnimationStateComponent {
	AnimationState AnimationState { get; }
}
}
