using UnityEngine;

namespace PelnoLor.Animation
{
    /// <summary>
    /// Interface for objects which follow an animation path.
    /// </summary>
    public interface IAnimationPathFollower
    {
        /// <summary>
        /// Gets the path which is currently followed.
        /// </summary>
        AnimationPath CurrentPath { get; }

        /// <summary>
        /// Gets the index of the current transition.
        /// </summary>
        int TransitionIndex { get; }

        /// <summary>
        /// Gets a value indicating whether the animation is performed.
        /// </summary>
        bool PerformAnimation { get; }

        /// <summary>
        /// Gets the normalized time of the current transition.
        /// </summary>
        float NormalizedTransitionTime { get; }

        /// <summary>
        /// Gets the offset used while following the path.
        /// </summary>
        Vector3 FollowOffset { get; }

        /// <summary>
        /// Performs one tick on the path.
        /// </summary>
        /// <param name="deltaTime">Delta time.</param>
        void PerformPathTick(float deltaTime);

        /// <summary>
        /// Attaches to the path.
        /// </summary>
        /// <param name="path">Path.</param>
        void AttachToPath(AnimationPath path);

        /// <summary>
        /// Removes from the path.
        /// </summary>
        /// <param name="path">Path.</param>
        void RemoveFromPath(AnimationPath path);
    }
}
