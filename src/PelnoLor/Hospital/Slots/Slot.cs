/*
 * Serializable slot record holding an index, an emptiness flag and an NPCData wrapped in a
 * Jsonable; Add and Remove replace the wrapper and the flag together.
 */
using NonPlayerCharacter;
using System;
using Json;
using UnityEngine;

namespace PelnoLor.Hospital.Slots {
	[Serializable] public class Slot {
		[SerializeField] private int index;
		[SerializeField] private bool isEmpty;
		[SerializeField] private Jsonable npc;

		public Slot(int index) {
			this.index = index;
			isEmpty = true;
			npc = new Jsonable(string.Empty);
		}

		public int Index => index;

		/// <summary>
		/// Uses an as-cast, so it yields null when the wrapper holds no NPCData.
		/// </summary>
		public NPCData NPC => npc.Object as NPCData;

		public bool IsEmpty => isEmpty;

		public void Add(NPCData data) {
			npc = new Jsonable(data);
			isEmpty = false;
		}

		public void Remove() {
			npc = new Jsonable(string.Empty);
			isEmpty = true;
		}

		public static explicit operator NPCData(Slot s) => s?.NPC;

		private class SlotException : System.Exception{
			public SlotException(string message) : base(message) { }
		}
	}
}
