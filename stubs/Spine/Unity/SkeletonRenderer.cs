// Stand-in for the Spine-Unity runtime: SkeletonRenderer, the component holding a Skeleton built from a
// SkeletonDataAsset with an initial skin. Nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent, IHasSkeletonDataAsset
    {
        public SkeletonDataAsset skeletonDataAsset;

        public string initialSkinName;

        [System.NonSerialized]
        public bool valid;

        protected Skeleton skeleton;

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

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public virtual void Awake()
        {
            Initialize(false);
        }

        // Builds the skeleton (again when overwrite is set).
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
            {
                return;
            }
            skeleton = new Skeleton(SkeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
            {
                skeleton.SetSkin(initialSkinName);
            }
            valid = true;
        }
    }
}
