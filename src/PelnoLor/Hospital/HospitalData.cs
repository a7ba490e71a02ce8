/*
 * Serializable data of one hospital: the lobby, the roof, the waiting queue, the floors (levels)
 * with their left and right rooms, and the list of every room that was set up on a floor. Hospital
 * saves it as JSON under its own name ("Hospital - 0") and fills the same instance again with
 * FromJsonOverwrite. The rooms list is written separately from the floors, so after a load its
 * entries are copies that Hospital matches to the floors by Identifier. Changes of the parts it
 * listens to are reported through Changed; GenerateLevel adds a floor on top and raises
 * CreatedLevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NonPlayerCharacter;
using PelnoLor.Hospital.Data;
using UnityEngine;

namespace PelnoLor.Hospital
{
	[Serializable]
	public class HospitalData
	{
		public event HospitalEvent Changed;
		public event HospitalLevelEvent CreatedLevel;

		[SerializeField] private HospitalDataRoom lobby;
		[SerializeField] private HospitalDataRoom roof;
		[SerializeField] private WaitingQueueData waitingqueue;
		[SerializeField] private List<HospitalDataLevel> levels = new List<HospitalDataLevel>();
		[SerializeField] private List<HospitalDataRoom> rooms = new List<HospitalDataRoom>();

		public HospitalData(HospitalDataRoom lobby)
		{
			this.lobby = lobby;
			roof = new HospitalDataRoom();
			waitingqueue = new WaitingQueueData(string.Empty);
		}

		public HospitalDataRoom Lobby
		{
			get { return lobby; }
		}

		public HospitalDataRoom Roof
		{
			get { return roof; }
		}

		public WaitingQueueData Waitingqueue
		{
			get { return waitingqueue; }
		}

		/// <summary>
		/// Floors from the bottom up; the floor at position i has the Index i + 1.
		/// </summary>
		public List<HospitalDataLevel> Levels
		{
			get { return levels; }
		}

		/// <summary>
		/// Every room data registered with AddRoom, in the order the rooms were set up.
		/// </summary>
		public List<HospitalDataRoom> Rooms
		{
			get { return rooms; }
		}

		/// <summary>
		/// The topmost floor, or null while the hospital has none.
		/// </summary>
		public HospitalDataLevel Current
		{
			get { return levels.LastOrDefault(); }
		}

		/// <summary>
		/// Adds an empty floor on top, listens to it and raises CreatedLevel before Changed, so
		/// the floor object exists before its first room is set.
		/// </summary>
		public HospitalDataLevel GenerateLevel()
		{
			HospitalDataLevel level = new HospitalDataLevel(levels.Count + 1);
			levels.Add(level);
			ListenTo(level);

			if (CreatedLevel != null)
				CreatedLevel(level);

			FireChanged();
			return level;
		}

		/// <summary>
		/// Registers a room set up on a floor; a room already in the list is not added twice.
		/// </summary>
		public void AddRoom(HospitalDataRoom room)
		{
			if (room == null || rooms.Contains(room))
				return;

			rooms.Add(room);
			FireChanged();
		}

		/// <summary>
		/// Number of floor sides that hold a room with the given id.
		/// </summary>
		public int Count(string roomId)
		{
			return levels.Count(l => l.Left.RoomId == roomId) + levels.Count(l => l.Right.RoomId == roomId);
		}

		public void ListenTo(HospitalDataRoom room)
		{
			room.Changed += OnRoomEvent;
		}

		public void ListenTo(WaitingQueueData queue)
		{
			queue.Added += OnWaitingQueueEvent;
			queue.Removed += OnWaitingQueueEvent;
		}

		public void ListenTo(HospitalDataLevel level)
		{
			level.OnCreateLeft += OnRoomEvent;
			level.OnCreateRight += OnRoomEvent;
			level.OnResetLeft += OnRoomEvent;
			level.OnResetRight += OnRoomEvent;
		}

		private void OnRoomEvent(HospitalDataRoom room)
		{
			FireChanged();
		}

		private void OnWaitingQueueEvent(NPCData npcData)
		{
			FireChanged();
		}

		private void FireChanged()
		{
			if (Changed != null)
				Changed();
		}
	}
}
