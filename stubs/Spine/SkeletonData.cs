// Stand-in for the Spine runtime: SkeletonData, the animations and skins of a skeleton, found by name.
namespace Spine
{
    public class SkeletonData
    {
        private readonly ExposedList<Animation> animations = new ExposedList<Animation>();
        private readonly ExposedList<Skin> skins = new ExposedList<Skin>();

        public ExposedList<Animation> Animations
        {
            get { return animations; }
        }

        public Skin DefaultSkin { get; set; }

        /// <summary>
        /// Nothing ever adds to these lists in this stub, so FindAnimation and FindSkin always
        /// return null, unlike Spine, whose loader fills them.
        /// </summary>
        public Animation FindAnimation(string animationName)
        {
            foreach (Animation animation in animations)
            {
                if (animation.name == animationName)
                {
                    return animation;
                }
            }
            return null;
        }

        public Skin FindSkin(string skinName)
        {
            foreach (Skin skin in skins)
            {
                if (skin.Name == skinName)
                {
                    return skin;
                }
            }
            return null;
        }
    }
}
