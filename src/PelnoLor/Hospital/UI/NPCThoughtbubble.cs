/*
 * Thought bubble above a character. Setup attaches it to the character's UI canvas, picks an icon
 * and starts an interval. Update grows it from zero to full size; once the interval has run out,
 * it shrinks the bubble back and destroys the game object. Setup must run before the first Update,
 * because Refresh reads the interval it creates.
 */
using PelnoLor;
using PelnoLor.Base;
using PelnoLor.Processes;
using PelnoLor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI
{
    public class NPCThoughtbubble : UIItem
    {
        public enum Types : int
        {
            Room = 0,
            Training,
            Idle,
            Angry
        }

        /// <summary>
        /// Default interval length for every type except Angry, which passes 60000 instead.
        /// </summary>
        static int cooldown = 2;

        NonPlayerCharacter.NPCData data;

        Interval interval;

        Vector3 destinationScale;

        bool markedAsDestroyed;

        protected override void Awake()
        {
            base.Awake();
        }
        
        /// <summary>
        /// Sets up the thoughtbubble with the character's data
        /// and shows the icon for the given type.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="type">Type.</param>
        public void Setup(NonPlayerCharacter.NPCData data, Types type)
        {
            this.data = data;
            
            SetParent();
            
            SetAction(type);

            destinationScale = Vector3.one;
            // Starting at zero scale with a target of one makes Update animate the bubble in.
            transform.localScale = Vector3.zero;
            
            if (type == Types.Angry)
                Start(60000);
            else
                Start();
        }

        internal void Start()
        {
            interval = new Interval(cooldown);
        }

        internal void Start(int ownCooldown)
        {
            interval = new Interval(ownCooldown);
        }

        internal void Cancel()
        {
            interval.Cancel();
        }

        internal void Refresh()
        {           
            // While time remains, nothing changes. Afterwards the bubble is marked and its target
            // scale is set to zero, which Update then animates.
            if (interval.RemainingSeconds > 0)
                return;

            markedAsDestroyed = true;

            destinationScale = Vector3.zero;
        }
        
        void Update()
        {
            if(destinationScale != transform.localScale)
            {
                // Each frame covers 20% of the remaining distance and snaps once the squared
                // distance is at most 0.2. From 0 toward 1 the scale runs 0.2, 0.36, 0.49, 0.59,
                // 0.67, 0.74, 0.79 and snaps there, since 3 × 0.21² ≈ 0.13.
                transform.localScale = Vector3.Lerp(transform.localScale, destinationScale, 0.2f);

                if((transform.localScale - destinationScale).sqrMagnitude <= 0.2f)
                    transform.localScale = destinationScale;
            }

            Refresh();

            if (markedAsDestroyed && destinationScale == Vector3.zero && transform.localScale == destinationScale)
                Destroy(gameObject);
        }
        
        void SetParent()
        {
            if (data == null)
                return;
            
            if (data.Parent == null)
                return;
            
			// Patients use canvas_PatientUI and everyone else canvas_DoctorUI. If that canvas is
			// not among the parent's ancestors, the bubble keeps its parent; passing false keeps
			// its local position and scale.
			if (data.Parent.GetComponentInAnchestorsByName<Canvas>((data is NonPlayerCharacter.PatientData) ? "canvas_PatientUI" : "canvas_DoctorUI") == null)
                return;

			transform.SetParent(data.Parent.GetComponentInAnchestorsByName<Canvas>((data is NonPlayerCharacter.PatientData) ? "canvas_PatientUI" : "canvas_DoctorUI").transform, false);
        }
        
        void SetAction(Types type)
        {
            Sprite sprite = null;
            var scale = Vector3.one * 0.08f;

            switch(type)
            {
                // Training icons end at 0.056 scale. Idle has no case of its own and falls to the
                // lobby room icon.
                case Types.Training: sprite = SpriteResources.Instance.Get(Sprites.TrainingIcon); scale *= 0.7f; break;
                case Types.Room: sprite = SpriteResources.Instance.GetRoomIcon(data.Parent.CurrentRoom.Data.RoomId); break;
                case Types.Angry: sprite = SpriteResources.Instance.Get(Sprites.AngryIcon); break;
                default: sprite = SpriteResources.Instance.GetRoomIcon("lobby"); break;
            }

            this.GetComponentInAnchestorsByName<Image>("img_ActionIcon").sprite = sprite;

            var rectTransform = this.GetComponentInAnchestorsByName<RectTransform>("img_ActionIcon");
            // The icon rect is sized to the sprite's pixel width and height before scaling.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sprite.rect.width);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sprite.rect.height);

            this.GetComponentInAnchestorsByName<RectTransform>("img_ActionIcon").localScale = scale;
        }
    }
}
