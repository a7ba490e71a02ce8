/*
 * Keeps NPCData in numbered slots, built as slots 0 to size-1; Add and ReaddDoctor can append a
 * slot when size is -1 or the list is extendable. In lobby mode, patients go to slots below
 * originalSize and doctors go to slots from originalSize up; otherwise Add takes the first empty
 * slot. Add, ReaddDoctor and Remove report changes through Added, Readded and Removed. Before
 * Unity saves, the slots are copied into json, and after loading they are rebuilt from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Json;
using NonPlayerCharacter;
using UnityEngine;

namespace PelnoLor.Hospital.Slots
{
	[Serializable]
	public class SlotList : ISlotList, ISerializationCallbackReceiver, IEnumerable<NPCData>
	{
		protected class SlotListException : System.Exception
		{
			public SlotListException(string message) : base(message) { }
		}

		/// <summary>
		/// Bounds the indexer, TypeIndexOf and RealIndexOf; it stays the same when slots are
		/// appended.
		/// </summary>
		[SerializeField]
		private int size;

		/// <summary>
		/// Splits patient slots (below) from doctor slots (at or above) for lobby placement,
		/// ReaddDoctor and GetNextEmptySlot.
		/// </summary>
		[SerializeField]
		private int originalSize;

		[SerializeField]
		private bool isExtendable;

		[HideInInspector, SerializeField]
		private JsonableList json;

		/// <summary>
		/// The <see cref="Slot"/>s of the list.
		/// </summary>
		[NonSerialized]
		private List<Slot> items;

		[NonSerialized]
		private bool isLobby;

		public delegate void SlotEvent(NPCData data, int index);

		public event SlotEvent Added;

		/// <summary>
		/// This event is called when an <see cref="NPCData"/> that is already in the list gets added again.
		/// </summary>
		public event SlotEvent Readded;
		public event SlotEvent Removed;

		/// <summary>
		/// Gets the amount of npc's in the list.
		/// </summary>
		/// <value>The count of npc's in the list.</value>
		public int Count => items.Where(slot => slot.IsEmpty == false).Count();

		public bool IsLobby
		{
			get
			{
				return isLobby;
			}
			set
			{
				isLobby = value;
			}
		}

		public int OriginalSize => originalSize;

		public NPCData this[int index]
		{
			get
			{
				// Valid indices are 0 to size-1, and an empty slot reads as null.
				if((0 > index) || (index >= size))
				{
					throw new SlotListException($"Index out of range! {index}");
				}

				return items[index].IsEmpty ? null : items[index].NPC;
			}

			set
			{
				if((0 > index) || (index >= size))
				{
					throw new SlotListException($"Index out of range! {index}");
				}

				// Assigning null empties the slot, while assigning to an occupied slot throws
				// instead of replacing.
				if(value == null)
				{
					items[index].Remove();
					return;
				}

				if(items[index].IsEmpty == false)
				{
					throw new SlotListException($"Slot is already used! {index}");
				}

				items[index].Add(value);
			}
		}

		public SlotList(int size, bool isExtendable = false)
		{
			this.size = size;
			this.originalSize = size;
			this.isExtendable = isExtendable;

			if(json == null)
			{
				json = new JsonableList();
			}

			if(items == null)
			{
				items = new List<Slot>();
				for(int i = 0; i < size; i++)
				{
					items.Add(new Slot(i));
				}
			}
		}

		public bool Contains(NPCData data)
		{
			return items.Where(s => s.IsEmpty == false).Select(s => s.NPC).Contains(data);
		}

		public bool Contains<T>() where T : NPCData
		{
			return CountOfType<T>() != 0;
		}

		public int CountOfType<T>() where T : NPCData
		{
			return items.Count(s => !s.IsEmpty && s.NPC is T);
		}

		/// <summary>
		/// Determines whether the specified slot index is empty.
		/// </summary>
		/// <returns><c>true</c> if the specified slot index is empty; otherwise, <c>false</c>.</returns>
		/// <param name="index">Slot index.</param>
		public bool IsSlotEmpty(int index, NPCData data = null)
		{
			// A slot that already holds the given data counts as empty for that data; otherwise
			// the slot's own IsEmpty decides.
			if(data != null && items.Where(i => i.Index == index).FirstOrDefault().NPC == data)
			{
				return true;
			}

			return items.Where(i => i.Index == index).FirstOrDefault().IsEmpty;
		}

		public int GetSlotForNPC(NPCData data)
		{
			if(items.Where(s => s.NPC == data).FirstOrDefault() == null)
			{
				return -1;
			}

			return items.Where(s => s.NPC == data).FirstOrDefault().Index;
		}

		/// <summary>
		/// Gets the next empty <see cref="Slot"/>.
		/// </summary>
		/// <returns>The next empty <see cref="Slot"/>.</returns>
		public int GetNextEmptySlot()
		{
			// Searches only the patient range (Index below originalSize) and takes the lowest
			// Index.
			return items.Where(s => s.IsEmpty && s.Index < originalSize).OrderBy(s => s.Index).FirstOrDefault().Index;
		}

		public void ReaddDoctor(NPCData data)
		{
			// Remove raises Removed first; the NPC then goes to the first empty doctor-range slot
			// or a newly appended one. If neither exists, it stays removed and Added is not
			// raised.
			Remove(data);
			Slot slot = items.Where(s => s.IsEmpty && s.Index >= originalSize).FirstOrDefault();

			if(slot == null)
			{
				if(size == -1 || isExtendable)
				{
					slot = new Slot(items.Count);
					items.Add(slot);
				}
			}

			if(slot != null)
			{
				slot.Add(data);
				Added?.Invoke(data, slot.Index);
			}
		}

		public void Add(NPCData data)
		{
			if(data == null)
			{
				return;
			}

			// A duplicate is not stored twice; instead, Readded reports its per-type index.
			if(Contains(data))
			{
				Readded?.Invoke(data, TypeIndexOf(data));
				return;
			}

			Slot slot;
			if(!IsLobby)
			{
				slot = items.Where(s => s.IsEmpty).FirstOrDefault();
			}
			else
			{
				if(data.IsDoctor)
				{
					slot = items.Where(s => s.IsEmpty && s.Index >= originalSize).FirstOrDefault();
					Debug.Log($"SlotList.AttachDoctor to {slot}(this.items.Where(s => s.IsEmpty && s.Index >= {originalSize}).FirstOrDefault())");
				}
				else
				{
					slot = items.Where(s => s.IsEmpty && s.Index < originalSize).FirstOrDefault();
					Debug.Log($"SlotList.AttachPatient to {slot}(this.items.Where(s => s.IsEmpty && s.Index < {originalSize}).FirstOrDefault())");
				}
			}

			if(slot == null)
			{
				// With no free slot, the list grows only when size is -1 or isExtendable, and the
				// new slot's Index is the current slot count. Otherwise the data is dropped and no
				// event fires.
				if(size == -1 || isExtendable)
				{
					slot = new Slot(items.Count);
					items.Add(slot);
				}
			}

			if(slot != null)
			{
				slot.Add(data);
				Added?.Invoke(data, slot.Index);
			}
		}

		public void Remove(NPCData data)
		{
			if(data == null)
			{
				return;
			}

			if(Contains(data) == false)
			{
				return;
			}

			// The type index is read before clearing, because afterwards data can no longer be
			// found. ToList fixes the matches before any slot changes.
			int index = TypeIndexOf(data);
			items.Where(s => data.Equals(s.NPC)).ToList().ForEach(s => s.Remove());
			Removed?.Invoke(data, index);
		}

		public int TypeIndexOf(NPCData data)
		{
			// Each type present gets a zero counter up front, so a match can read its counter even
			// if it is the first of its type.
			IEnumerable<NPCData> npcs = items.Select(s => s.NPC).OfType<NPCData>();
			Dictionary<Type, int> indices = new Dictionary<Type, int>();
			foreach(Type type in npcs.Select(npc => npc.GetType()).Distinct())
			{
				indices.Add(type, 0);
			}

			// Counts NPCs per runtime type in slot order, and on a match returns the count of
			// earlier NPCs of the same type. Example: with slots [patient A, doctor, patient B],
			// asking for B counts A (patients = 1), counts the doctor separately, then returns 1.
			for(int i = 0; i < size; i++)
			{
				if(data.Equals(this[i]))
				{
					return indices[this[i].GetType()];
				}

				if(this[i] != null)
				{
					Type type = this[i].GetType();
					if(!indices.ContainsKey(type))
					{
						indices.Add(type, 0);
					}
					indices[type]++;
				}
			}

			// Reached when data is not found in slots 0 to size-1, and returns how many NPCs of
			// its type were counted there.
			return indices[data.GetType()];
		}

		public int RealIndexOf(NPCData data)
		{
			// counter moves in step with i, so the result is the slot index of the first match, or
			// -1.
			int counter = 0;
			for(int i = 0; i < size; i++)
			{
				if(data.Equals(this[i]))
				{
					return counter;
				}
				counter++;
			}

			return -1;
		}

		public T ElementAt<T>(int index) where T : NPCData
		{
			// index counts only occupied slots holding a T, in slot order; LINQ ElementAt throws
			// when it is out of range.
			return items.Where(s => !s.IsEmpty).Select(s => s.NPC).OfType<T>().ElementAt(index);
		}

		public T First<T>() where T : NPCData
		{
			return items.Where(s => !s.IsEmpty).Select(s => s.NPC).OfType<T>().FirstOrDefault();
		}

		public T[] OfType<T>() where T : NPCData
		{
			return items.Where(s => !s.IsEmpty).Select(s => s.NPC).OfType<T>().ToArray();
		}

		public IEnumerator<NPCData> GetEnumerator()
		{
			// Enumerates a copied list, so changing the slots during a foreach does not disturb
			// it.
			return items.Where(s => !s.IsEmpty).Select(s => s.NPC).ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.Where(s => !s.IsEmpty).Select(s => s.NPC).ToList().GetEnumerator();
		}

		public void OnBeforeSerialize()
		{
			// Clearing first stops json from piling up slots over repeated serializations.
			json.Clear();
			items.ForEach(s => json.Add(s));
		}

		public void OnAfterDeserialize()
		{
			// Restores the slots in the order they were saved.
			items.Clear();
			items.AddRange(json.GetItems<Slot>());
		}
	}
}
