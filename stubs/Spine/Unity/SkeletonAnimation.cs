// Stand-in for the Spine-Unity runtime: SkeletonAnimation, a SkeletonRenderer with an AnimationState that each
// frame's Update advances by Time.deltaTime (raising the state's Start/End/Complete). Nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : SkeletonRenderer, IAnimationStateComponent
    {
        public float timeScale = 1f;

        public bool loop;

        [SerializeField]
        private string _animationName;

        protected AnimationState state;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        // The animation playing on track 0.
        public string AnimationName
        {
            // This stub gives AnimationName only a getter, unlike spine-unity, where setting it
            // plays the named animation on track 0.
            get
            {
                if (!valid)
                {
                    return _animationName;
                }
                TrackEntry entry = state.GetCurrent(0);
                return entry == null ? null : entry.Animation.name;
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
            {
                return;
            }
            base.Initialize(overwrite);
            state = new AnimationState(SkeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(_animationName))
            {
                state.SetAnimation(0, _animationName, loop);
            }
        }

        public virtual void Update()
        {
            if (!valid)
            {
                return;
            }
            float deltaTime = Time.deltaTime * timeScale;
            state.Update(deltaTime);
            state.Apply(skeleton);
        }
    }
}
