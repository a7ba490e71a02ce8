// Stand-in for the Spine-Unity runtime: SkeletonGraphic, the UI (Canvas) form of a skeleton with an AnimationState
// that each frame's Update advances by Time.deltaTime times timeScale. Nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic, ISkeletonComponent, IAnimationStateComponent, IHasSkeletonDataAsset
    {
        public SkeletonDataAsset skeletonDataAsset;

        public string initialSkinName = "default";

        public string startingAnimation;

        public bool startingLoop;

        public float timeScale = 1f;

        protected Skeleton skeleton;

        protected AnimationState state;

        // An object set up without an asset (there are no exported Spine files) gets a blank one.
        public SkeletonDataAsset SkeletonDataAsset
        {
            get
            {
                if (skeletonDataAsset == null)
                {
                    skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
                }
                return skeletonDataAsset;
            }
        }

        public bool IsValid
        {
            get { return skeleton != null; }
        }

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Initialize(false);
        }

        // Builds skeleton and state (again when overwrite is set).
        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite)
            {
                return;
            }
            SkeletonData data = SkeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
            {
                skeleton.SetSkin(initialSkinName);
            }
            state = new AnimationState(data);
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                state.SetAnimation(0, startingAnimation, startingLoop);
            }
        }

        public virtual void Update()
        {
            if (!IsValid)
            {
                return;
            }
            float deltaTime = Time.deltaTime * timeScale;
            state.Update(deltaTime);
            state.Apply(skeleton);
        }
    }
}
