namespace PelnoLor.UI
{
    using Spine;
    using Spine.Unity;
    using UnityEngine;

    /// <summary>
    /// Represents a pharmachine.
    /// </summary>
    public class Pharmachine : UIItem
    {
        /// <summary>
        /// The skeleton animation.
        /// </summary>
        private SkeletonGraphic skeletonAnimation;

        /// <summary>
        /// Gets or sets the Animation.
        /// </summary>
        public SkeletonGraphic Animation
        {
            get
            {
                if (skeletonAnimation == null)
                {
                    skeletonAnimation = GetComponent<SkeletonGraphic>();
                }
                return skeletonAnimation;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is moving.
        /// </summary>
        public bool isMoving { get; private set; }

        /// <summary>
        /// The parent to this pharmachine.
        /// </summary>
        private ProdSlot parent;

        /// <summary>
        /// Runs on the beginning.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.isMoving = false;
            this.Animation.AnimationState.Complete += this.RefreshGameObject;
        }

        /// <summary>
        /// Refreshes the game-object.
        /// </summary>
        /// <param name="trackEntry">The track entry.</param>
        private void RefreshGameObject(TrackEntry trackEntry)
        {
            switch (trackEntry.Animation.name)
            {
                case "vanish":
                    {
                        this.gameObject.SetActive(false);
                        break;
                    }

                case "move":
                    {
                        this.isMoving = false;
                        this.gameObject.transform.parent.GetComponent<MedShelf>().SetPosition();
                        break;
                    }
            }
        }

        /// <summary>
        /// Plays the specified animation.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="loop">if set to <c>true</c> [loop].</param>
        private void Play(string name, bool loop)
        {
            this.Animation.AnimationState.SetAnimation(0, name, loop);
        }

        /// <summary>
        /// Adds the specified animation.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="loop">if set to <c>true</c> [loop].</param>
        /// <param name="delay">The delay.</param>
        private void Add(string name, bool loop, float delay = 0)
        {
            this.Animation.AnimationState.AddAnimation(0, name, loop, delay);
            this.Animation.AnimationState.Start -= this.InvokeSound;
            this.Animation.AnimationState.Start += this.InvokeSound;
        }

        /// <summary>
        /// Invokes the sound.
        /// </summary>
        /// <param name="trackEntry">The track entry.</param>
        private void InvokeSound(TrackEntry trackEntry)
        {
            if (!trackEntry.Animation.Name.Equals("work"))
            {
                SoundManager.Instance.StopSound(SoundManager.Sounds.PharmacyProducing);
            }
            else if (trackEntry.Animation.Name.Equals("work") && (!SoundManager.Instance.IsPlaying(SoundManager.Sounds.PharmacyProducing)))
            {
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.PharmacyProducing, 0, true);
            }
        }

        /// <summary>
        /// Setups the specified slot.
        /// </summary>
        /// <param name="slot">The slot.</param>
        public void Setup(ProdSlot slot)
        {
            this.parent = slot;
            this.Appear();
        }

        /// <summary>
        /// Appears this instance.
        /// </summary>
        public void Appear()
        {
            this.Play("appear", false);
            this.Add("on", false);
            this.Add("work", true, 0.2f);
        }

        /// <summary>
        /// Disappears this instance.
        /// </summary>
        public void Disappear()
        {
            this.Play("off", false);
            this.Add("vanish", false);
        }

        /// <summary>
        /// Moves this instance.
        /// </summary>
        public void Move()
        {
            this.isMoving = true;
            this.Play("off", false);
            this.Add("move", false);
        }

        /// <summary>
        /// Works this instance.
        /// </summary>
        public void Work()
        {
            this.Play("on", false);
            this.Add("work", true, 0.2f);
        }
    }
}
