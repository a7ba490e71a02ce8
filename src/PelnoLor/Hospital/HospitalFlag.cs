/*
 * Raises or lowers a flag to show whether some doctor has finished training, once doctor features
 * are unlocked. Awake hooks NPC changes, finds the flag transform, starts it lowered and reads the
 * unlocked state from the save module. While still locked, it waits for the player's unlock event,
 * whose handler unsubscribes itself. Each doctor change runs CheckState, which shows or hides the
 * object by IsUnlocked and calls Switch when the flag position disagrees with training state.
 * Update eases the flag between the two heights over half a second.
 */
using System;
using PelnoLor.Core;
using PelnoLor.Prototype;
using NonPlayerCharacter;
using UnityEngine;

namespace PelnoLor.Hospital
{
	public class HospitalFlag : MonoBehaviour, IDoctorFeature
	{
		private static readonly Vector3 activePosition = new Vector3(0, 3.40117f, 0);
		private static readonly Vector3 inactivePosition = new Vector3(0, 1.536f, 0);


		private Transform flag;
		private bool isActive;
		private bool run;
		private float timer;

		private const float duration = 0.5f;

		public bool IsUnlocked { get; private set; }

		public bool IsListeningToPlayer { get; private set; }

		private void Awake()
		{
			NPCController.Instance.Changed += OnNonPlayerCharacterChanged;
			
			flag = this.GetComponentInAnchestorsByName<Transform>("flag");
			if (flag == null)
			{
				throw new NullReferenceException("Unable to find flag!");
			}
			
			isActive = false;
			run = false;
			flag.localPosition = inactivePosition;
			IsListeningToPlayer = false;
			
			CheckUnlockedDoctorFeatures();
		}

		private void OnDestroy()
		{
			if (IsListeningToPlayer)
			{
				GameController.Instance.Player.UnlockedDoctorFeatures -= OnPlayerUnlockedDoctorFeatures;
			}

			NPCController.Instance.Changed -= OnNonPlayerCharacterChanged;
		}

		private void Update()
		{
			if (!run)
			{
				return;
			}

			timer += Time.deltaTime;
			var percent = Mathf.Clamp01(timer / duration);

			if (!isActive)
			{
				// When lowering, the input runs from 1 down to 0 as the timer grows, so the flag
				// travels from the raised height back to the lowered one.
				percent = Easings.EaseIn(1 - percent, EasingTypes.Cubic);
			}
			else
			{
				percent = Easings.EaseOut(percent, EasingTypes.Cubic);
			}
			
			flag.localPosition = Vector3.Lerp(inactivePosition, activePosition, percent);
			// Stops once the timer reaches the 0.5 second duration, leaving the flag at its end
			// height.
			run = timer < duration;
		}

		public void Switch()
		{
			// A switch during a running move keeps the elapsed time rather than restarting it, so
			// the reversed move ends when the original one would have.
			if (!run)
			{
				timer = 0;
			}
			
			isActive = !isActive;
			run = true;
		}

		private void OnNonPlayerCharacterChanged(NPC npc)
		{
			if (!(npc is Doctor))
			{
				return;
			}
			
			CheckState();
		}

		private void CheckState()
		{
			// Unity's overloaded comparison is true for a destroyed component, which can still
			// receive NPC change events.
			if (this == null)
			{
				return;
			}

			var anyDoctorInTraining = NPCController.Instance.IsAnyDoctorInTraining();
			// Deactivating the object also stops Update from running, so a flag that is still
			// locked never animates.
			gameObject.SetActive(IsUnlocked);

			if (isActive != NPCController.Instance.ContainsDoctorWithFinishedTraining())
			{
					Switch();
			}
		}

		public void CheckUnlockedDoctorFeatures()
		{
			IsUnlocked = SaveHandler.Module.Get<bool>("UnlockedDoctorFeatures");
			if (!IsUnlocked)
			{
				if (!IsListeningToPlayer)
				{
					ListenToPlayer();
				}
			}
			else
			{
				CheckState();
			}
		}

		public void OnPlayerUnlockedDoctorFeatures(Player player)
		{
			GameController.Instance.Player.UnlockedDoctorFeatures -= OnPlayerUnlockedDoctorFeatures;
			IsListeningToPlayer = false;
			
			IsUnlocked = true;
			
			CheckState();
		}

		public void ListenToPlayer()
		{
			GameController.Instance.Player.UnlockedDoctorFeatures += OnPlayerUnlockedDoctorFeatures;
			IsListeningToPlayer = true;
		}
	}
}
