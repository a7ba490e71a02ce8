using PelnoLor;
using System;
using Tutorial.Hands;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
    /// <summary>
    /// Renders a full animated tutorial hand.
    /// </summary>
    [Serializable]
    public class Hand : MonoBehaviour
    {

        /// <summary>
        /// Absolute transition time in seconds.
        /// <para>Useful for Mouse Drag as it is **please tap the corner** tutorial</para>
        /// </summary>
        private const float absoluteDuration = 0.5f;

        /// <summary>
        /// Absolute distance
        /// <para>Useful for Mouse Drag as it is **please tap the corner** tutorial</para>
        /// </summary>
        private const float absoluteDistance = 1280;

        /// <summary>
        /// Drag movement between source and destination.
        /// </summary>
        Drag drag;

        /// <summary>
        /// Transition source.
        /// <para>RectTransform inside UI Canvas.</para>
        /// </summary>
        [SerializeField]
        private LogicalParent source;

        /// <summary>
        /// Transition destination.
        /// <para>Any GameObject</para>
        /// </summary>
        [SerializeField]
        private LogicalParent destination;

        /// <summary>
        /// Current implementation of animator state.
        /// </summary>
        private bool isPerformingAnimation = false;

        /// <summary>
        /// Animator to be used to animate.
        /// </summary>
        private Animator animator;

        /// <summary>
        /// Rect Transform of this tutoria hand.
        /// </summary>
        private RectTransform rectTransform;

        /// <summary>
        /// Current tutorial Hand to be used to indicate.
        /// </summary>
        public static Hand Current { get; private set; }

        private void Awake()
        {
            rectTransform = (RectTransform)transform;
            animator = GetComponent<Animator>();

            if (animator == null)
                throw new TutorialException("Unable to find tutorial hand's animator!");
        }

        private void SetAnimationTrigger(string trigger)
        {
            if (!gameObject.activeSelf) return;

            if (!animator.isInitialized)
                animator.Rebind();

            animator.SetTrigger(trigger);
        }

        public void PerformTab(Transform root, Vector3 offset)
        {
            source = new LogicalParent(transform.parent as RectTransform, root, offset);
            rectTransform.anchoredPosition = source;

            GameController.TutorialTick -= TickTab;
            GameController.TutorialTick += TickTab;
            SetAnimationTrigger("Tab");
        }

        private void TickTab(float deltaTime)
        {
            rectTransform.anchoredPosition = source;
        }

        public void PerformDrag(Transform src, Vector3 srcOffset, Transform dst, Vector3 dstOffset)
        {
            GameController.TutorialTick -= TickDrag;
            GameController.TutorialTick += TickDrag;

            var parent = transform.parent as RectTransform;

            source = new LogicalParent(parent, src, srcOffset);
            destination = new LogicalParent(parent, dst, dstOffset);

            drag = new Drag(source, destination, 0.75f);
            drag.Ended += () => SetAnimationTrigger("DragEnd");

            SetAnimationTrigger("DragStart");
            TickDrag(0);
        }

        private void TickDrag(float deltaTime)
        {
            if (!gameObject.activeSelf) return;

            drag.Refresh(deltaTime);
            rectTransform.anchoredPosition = drag.Position;
        }

        /// <summary>
        /// <para>OnAnimationEvent:</para>
        /// <para>	Start</para>
        /// <para> End</para>
        /// </summary>
        /// <param name="command"></param>
        public void OnAnimationEvent(string command)
        {
            command = command.ToLower();

            if (command.Equals("start") && isPerformingAnimation)
            {
                SetAnimationTrigger("DragStart");
                drag.Reset();
                TickDrag(0);

                isPerformingAnimation = false;
            }

            if (command.Equals("end") && !isPerformingAnimation)
            {
                drag.Start();
                isPerformingAnimation = true;
            }
        }

        private void OnDestroy()
        {
            GameController.TutorialTick -= TickTab;
            GameController.TutorialTick -= TickDrag;
        }

        public void OnPathEnded(NonPlayerCharacter.NPC npc)
        {
            if (!npc.transform.Equals(source.Transform) && !npc.transform.Equals(destination.Transform))
                return;

            gameObject.SetActive(true);

            isPerformingAnimation = false;
            SetAnimationTrigger("DragStart");
            drag.Reset();
            TickDrag(0);
            NonPlayerCharacter.NPC.PathEnded -= OnPathEnded;
        }
    }
}
