// Stand-in for the Spine-Unity runtime: SkeletonDataAsset, the asset holding a skeleton's data. Without exported
// Spine files its SkeletonData stays empty: no animation or skin is found by name.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        private SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null)
            {
                skeletonData = new SkeletonData();
            }
            return skeletonData;
        }
    }
}
