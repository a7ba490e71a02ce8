// Stand-in for the Spine runtime: Skeleton, the posed instance of a SkeletonData (skin by name, flip; nothing is drawn).
namespace Spine
{
    public class Skeleton
    {
        private readonly SkeletonData data;
        private Skin skin;

        public Skeleton(SkeletonData data)
        {
            this.data = data;
            this.skin = data.DefaultSkin;
        }

        public SkeletonData Data
        {
            get { return data; }
        }

        public Skin Skin
        {
            get { return skin; }
            set { skin = value; }
        }

        public bool FlipX { get; set; }

        // A skin missing from the data is taken as an empty skin of that name.
        public void SetSkin(string skinName)
        {
            Skin found = data.FindSkin(skinName);
            skin = found ?? new Skin(skinName);
        }

        // The stand-in has no bones or slots to pose, so the setup pose is the pose it always has.
        public void SetToSetupPose()
        {
        }
    }
}
