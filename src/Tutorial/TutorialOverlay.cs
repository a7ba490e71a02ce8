/*
 * Shows an animated hand that points at what the active tutorial step expects. Awake finds the
 * child Guide and subscribes to the controller's step activation and deactivation; OnDestroy
 * removes both subscriptions. A tap-to-continue step gets a hand on the guide panel. A step
 * expecting a room, pin or button click starts a coroutine that waits until the trigger's object
 * exists, then taps on it. Deactivation stops that coroutine and destroys the hand. RetryCreation
 * replays activation for the stored step, and AddEventMediator schedules that replay for the next
 * pin creation.
 */
using Tutorial.Hands;
using PelnoLor.Hospital.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Alvario.Extensions;

namespace Tutorial
{
    public class TutorialOverlay : MonoBehaviour
    {
        /// <summary>
        /// Kept so RetryCreation can replay activation for the same step.
        /// </summary>
        private Step currentStep;
        /// <summary>
        /// Set by InvokeAgain once its hand is placed. StartCoroutine runs the routine up to its
        /// first yield at once, so when the target already exists this is true by the time
        /// RetryCreation checks it.
        /// </summary>
        private bool creationSucceeded;
        private bool retriedCreation;
        /// <summary>
        /// Holds the single polling coroutine; a new activation stops the previous one before
        /// starting its own.
        /// </summary>
        private Coroutine handRoutine;

        public Guide Guide { get; private set; }
        public Hand Hand { get; private set; }

        private void Awake()
        {
            Guide = GetComponentInChildren<Guide>(true);
            Controller.Instance.StepActivated += OnStepActivated;
            Controller.Instance.StepDeactivated += OnStepDeactivated;
        }

        private void OnStepActivated(Step step)
        {
            currentStep = step;
            if (step.TabToContinue)
            {
                GenerateTabHand(Guide.transform, Offsets.Get("panel_Guide"));
            }
            else if (StepShowsHand(step))
            {
                if (handRoutine != null) StopCoroutine(handRoutine);
                handRoutine = StartCoroutine(InvokeAgain(step));
            }
        }

        private IEnumerator InvokeAgain(Step step)
        {
            List<Interactions> clicks = new List<Interactions> { Interactions.RoomClick, Interactions.Button, Interactions.PinClick };
            // The first requirement with a click interaction supplies the trigger string. That
            // string is used both to find the target and as the Offsets key.
            string hierarchy = step.Requirements.Where(r => clicks.Contains(r.Interaction)).Select(r => r.Trigger).FirstOrDefault();
            GameObject target = hierarchy.Find();
            // Polls once per frame, because objects such as pins, doctors or rooms can be created
            // after the step activates.
            while (target == null)
            {
                target = hierarchy.Find();
                yield return null; // Let all created components call Start
            }
            GenerateTabHand(target.transform, Offsets.Get(hierarchy));
            creationSucceeded = true;
        }

        private void OnStepDeactivated(Step step)
        {
            if (handRoutine != null) StopCoroutine(handRoutine);
            handRoutine = null;
            DestroyHand();
        }

        #region Error Management

        // This is a workaround for the problem that new components are created after the UI-Buttons appear (OnStepActivated)
        // -> e.g. pin, doctor, room etc. So the created NPCs and PinHands will have null values because the corresponding overlay was not ready for them.
        private void RetryCreation()
        {
            retriedCreation = true;
            creationSucceeded = false;
            OnStepActivated(currentStep);
            if (creationSucceeded) 
                Debug.Log("Sucessfully recreated! " + currentStep.Name + "\nTriggers = \n{" + string.Join("\n ", currentStep.Requirements.Select(r => r.Trigger).ToArray()) + "\n}");
        }

        // retries the hand creation once a pin has been created
        private void AddEventMediator(Step step)
        {
            TutorialEventMediator mediator = TutorialEventMediator.CreateOn(this);
            // The pin argument is ignored; any pin creation triggers one retry, and the mediator
            // then destroys itself.
            if (step.ExpectsInteraction(Interactions.PinClick)) mediator.AddArg<Action<Pin>>(pin => { RetryCreation(); });
            mediator.ShallBeDestroyedAfterInvoke = true;
        }

        #endregion

        #region Hands

        private void GenerateTabHand(Transform root, Vector3 offset)
        {
            // Replaces any existing hand before creating the new one.
            if (Hand != null) Destroy(Hand.gameObject);
            Hand = CreateHand();
            Hand.PerformTab(root, offset);
        }

        private void GenerateDragHand(Transform src, Vector3 srcOffset, Transform dst, Vector3 dstOffset)
        {
            Hand = CreateHand();
            Hand.PerformDrag(src.transform, srcOffset, dst.transform, dstOffset);
        }

        private Hand CreateHand()
        {
            // The new hand is parented to the overlay, made the last sibling so it draws above the
            // other children, scaled to 0.8, and announced with the HandIn sound.
            Hand hand = Instantiate(PrefabResources.Instance.Get("Tutorial/panel_TutorialHand")).GetComponent<Hand>();
            hand.transform.SetParent(transform);
            hand.transform.SetAsLastSibling();
            hand.transform.localScale = Vector3.one * .8f;
            SoundManager.Instance.InvokeSound(SoundManager.Sounds.HandIn, .0f, false);
            return hand;
        }

        private void DestroyHand()
        {
            // Unity's null check treats an already destroyed hand as null, so repeated calls are
            // harmless.
            if (Hand != null) Destroy(Hand.gameObject);
        }

        private static readonly List<Interactions> handInteractions = new List<Interactions> { Interactions.RoomClick, Interactions.PinClick, Interactions.Button };
        /// <summary>
        /// True when the step expects at least one of room click, pin click or button.
        /// </summary>
        private static bool StepShowsHand(Step step) => handInteractions.Select(i => step.ExpectsInteraction(i)).Contains(true);

        #endregion

        private void OnDestroy()
        {
            Controller.Instance.StepActivated -= OnStepActivated;
            Controller.Instance.StepDeactivated -= OnStepDeactivated;
        }
    }
}
