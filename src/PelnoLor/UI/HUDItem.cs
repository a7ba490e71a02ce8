/*
 * Base for HUD elements: the sealed Awake runs the subclass's Initialize and then registers the
 * item with HUDContainer. Open and Close do nothing unless overridden, and CanBeInitialized is
 * only set by EnableInitialisation.
 */
using PelnoLor.Core;

namespace PelnoLor.UI
{
    public abstract class HUDItem : UIItem, IOpenClose, IInitializable
    {
        protected HUDItem()
            : base()
        { }

        public bool CanBeInitialized { get; private set; }

        public bool IsInitialized { get; protected set; }

        public bool IsOpen { get; protected set; }

        public abstract void Initialize();

        protected sealed override void Awake()
        {
            base.Awake();
            Initialize();
            
            HUDContainer.Instance.Add(this);

        }

        public virtual void Close()
        {
        }

        public virtual void Open()
        {
        }

        public void EnableInitialisation()
        {
            CanBeInitialized = true;
        }
    }
}
