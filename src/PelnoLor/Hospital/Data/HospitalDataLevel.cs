/*
 * Data of one hospital floor: the room data on its left and its right side. SetLeft and SetRight
 * give a side its room id and raise the side's create event (or its reset event for an empty id),
 * which the level object and the hospital turn into a room. OverrideRoom puts another room's data
 * on a side, as a swap or a restore of orphaned rooms does. Index 1 is the first floor above the
 * lobby; the edit level uses -1.
 */
using System;
using UnityEngine;

namespace PelnoLor.Hospital.Data
{
	[Serializable]
	public class HospitalDataLevel
	{
		public event HospitalRoomEvent OnCreateLeft;
		public event HospitalRoomEvent OnCreateRight;
		public event HospitalRoomEvent OnResetLeft;
		public event HospitalRoomEvent OnResetRight;

		private const string leftKey = "left";
		private const string rightKey = "right";

		[SerializeField] private int index;
		[SerializeField] private HospitalDataRoom left;
		[SerializeField] private HospitalDataRoom right;

		public HospitalDataLevel(int index)
		{
			this.index = index;
			left = new HospitalDataRoom();
			right = new HospitalDataRoom();
		}

		public int Index
		{
			get { return index; }
		}

		public HospitalDataRoom Left
		{
			get { return left; }
		}

		public HospitalDataRoom Right
		{
			get { return right; }
		}

		/// <summary>
		/// Gives the left side the room id and raises OnCreateLeft. Calling it again with the id
		/// the side already has restores that room after a load.
		/// </summary>
		public void SetLeft(string roomId)
		{
			left.SetId(roomId, leftKey, GlobalConstants.GenerateUniqueId(leftKey, index));

			if (left.IsEmpty)
			{
				if (OnResetLeft != null)
					OnResetLeft(left);
			}
			else if (OnCreateLeft != null)
			{
				OnCreateLeft(left);
			}
		}

		/// <summary>
		/// Gives the right side the room id and raises OnCreateRight.
		/// </summary>
		public void SetRight(string roomId)
		{
			right.SetId(roomId, rightKey, GlobalConstants.GenerateUniqueId(rightKey, index));

			if (right.IsEmpty)
			{
				if (OnResetRight != null)
					OnResetRight(right);
			}
			else if (OnCreateRight != null)
			{
				OnCreateRight(right);
			}
		}

		/// <summary>
		/// Puts the given room data on the side ("left" or "right") without raising an event.
		/// </summary>
		public void OverrideRoom(string side, HospitalDataRoom room)
		{
			if (side == leftKey)
				left = room;
			else if (side == rightKey)
				right = room;
		}
	}
}
