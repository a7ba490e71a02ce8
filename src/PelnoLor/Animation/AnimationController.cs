/*
 * Keeps the set of path followers and ticks them once per step. Removal is deferred: Remove only
 * queues a follower, and PerformAnimationStep drops queued followers after its loop, because
 * changing a List while enumerating it with foreach throws. Add cancels a pending removal, and
 * Contains also counts queued followers.
 */
using System.Collections.Generic;
using System.Linq;

namespace PelnoLor.Animation {
    public class AnimationController : List<IAnimationPathFollower> {

        private static AnimationController unique;
        private readonly List<IAnimationPathFollower> toRemoveAfterStep = new List<IAnimationPathFollower>();

        private AnimationController() {
        }

        public static AnimationController Instance {
            get {
                if (unique == null) {
                    unique = new AnimationController();
                }
                return unique;
            }
        }

        /// <summary>
        /// These members hide the List ones with new, so calls made through a
        /// List&lt;IAnimationPathFollower&gt; reference bypass the queue. A follower queued for
        /// removal is still in the base list, so here Add only unqueues it.
        /// </summary>
        public new void Add(IAnimationPathFollower follower) {
            if (toRemoveAfterStep.Contains(follower)) {
                toRemoveAfterStep.Remove(follower);
            }
            if (!Contains(follower)) {
                base.Add(follower);
            }
        }

        public new void Remove(IAnimationPathFollower follower) {
            if (!toRemoveAfterStep.Contains(follower)) {
                toRemoveAfterStep.Add(follower);
            }
        }

        public new bool Contains(IAnimationPathFollower follower) {
            return base.Contains(follower) || toRemoveAfterStep.Contains(follower);
        }

        public void PerformAnimationStep(float deltaTime) {
            foreach (var follower in this) {
                // Followers with PerformAnimation false are skipped but stay in the list.
                if (follower.PerformAnimation) {
                    follower.PerformPathTick(deltaTime);
                }
            }

            if (toRemoveAfterStep.Count > 0) {
                RemoveAll(f => toRemoveAfterStep.Contains(f));
                toRemoveAfterStep.Clear();
            }
        }
    }
}
