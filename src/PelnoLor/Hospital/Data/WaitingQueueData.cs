/*
 * Keeps an ordered queue of NPCs waiting for the break room, mirrored into a serializable
 * JsonableList so it survives saving. Add and Remove change both lists and fire the Added and
 * Removed events; Refresh moves the head into the break room when a spot is free and then snaps
 * the rest onto queue points. GetTransitionIndex maps a queue position to a point counted from the
 * end of the side's queue path. The static Doctor.Recovered event pops the head of the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NonPlayerCharacter;
using PelnoLor.Animation;
using Json;
using UnityEngine;

namespace PelnoLor.Hospital.Data
{
    [Serializable]
    public class WaitingQueueData : ISerializationCallbackReceiver, IEnumerable<NPCData>
    {
        /// <summary>
        /// Created on first access, since the non-serialized list is null after deserialization.
        /// </summary>
        private List<NPCData> data
        {
            get
            {
                if(_data == null)
                {
                    _data = new List<NPCData>();
                }
                return _data;
            }
        }

        /// <summary>
        /// The argument is unused. The constructor subscribes to the static Doctor.Recovered event,
        /// so the queue stays subscribed while that event holds it.
        /// </summary>
        public WaitingQueueData(string dummy)
        {
            if(json == null)
            {
                json = new JsonableList();
            }
            if(data == null)
            {
                _data = new List<NPCData>();
            }
            loaded = false;
            Doctor.Recovered += OnDoctorRecovered;
            show = false;
        }

        public int Count { get { return data.Count; } }

        private NPCData firstInList { get { return data.FirstOrDefault(); } }

        public bool Show { get { return show; } }

        public List<NPCData> All { get { return data; } }

	    public event WaitingQueueCallback Added;
	    public event WaitingQueueCallback Removed;
		
        /// <summary>
        /// Duplicates are ignored and fire no event, but any call, duplicate or not, sets show to
        /// true, which nothing here resets.
        /// </summary>
        public void Add(NPCData data)
        {
            if(!this.data.Contains(data))
            {
                this.data.Add(data);
                json.Add(data);

                if (Added != null)
                {
                    Added(data);
                }
            }

            if (!show)
            {
                show = true;
            }
        }

        public void Remove(NPCData data)
        {
            if(this.data.Contains(data))
            {
                this.data.Remove(data);
                json.Remove(data);
                if (Removed != null)
                {
                    Removed(data);
                }
            }
        }

        public int IndexOf(NPCData data)
        {
            for (int i = 0; i < this.data.Count; i++)
            {
                if (data.Equals(this.data[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// An NPC that cannot be placed gets the path's last point; other indices are clamped into
        /// the path's range.
        /// </summary>
        public AnimationPoint GetDestinationPoint(NPCData data)
        {
            var index = GetTransitionIndex(data);
            var leftRight = HospitalController.Instance.Active.BreakRoom.Data.IsLeft ? NPC.GeneralAnimations.WaitingQueue.Left : NPC.GeneralAnimations.WaitingQueue.Right;
            
            if(index == -1)
            {
                return leftRight.Points.LastOrDefault();
            }

            var elementIndex = Mathf.Clamp(index, 0, leftRight.Points.Length - 1);
            return leftRight.Points.ElementAtOrDefault(elementIndex);
        }

        public int GetTransitionIndex(NPCData npc)
        {
            var breakroom = HospitalController.Instance.Active.BreakRoom;
            if(breakroom == null)
            {
                return -1;
            }
            
            var leftRight = HospitalController.Instance.Active.BreakRoom.Data.IsLeft ? NPC.GeneralAnimations.WaitingQueue.Left : NPC.GeneralAnimations.WaitingQueue.Right;
            
            if(leftRight == null)
            {
                return -1;
            }
            
            // With a 5-point path, the head (index 0) maps to 4 and the next NPC to 3; an NPC not
            // in the queue gives IndexOf -1, so 5, which GetDestinationPoint clamps to 4. Max
            // keeps positions beyond the path at 0.
            return Mathf.Max(0, leftRight.Points.Length - this.data.IndexOf(npc) - 1);
        }

        public void Refresh()
        {
            if (firstInList == null) return;

            var npc = firstInList;
			var room = HospitalController.Instance.Active.BreakRoom;
			// The head is moved only if the break room holder has a free spot for it; otherwise
			// the queue is left as it is.
			if (room.Holder.HasFreeSpot(npc))
            {
				DoctorData dctr = npc as DoctorData;
				(dctr.Parent as Doctor).AttachToRoom(room);
                Remove(npc);
                RefreshPositions();
            }
        }

        private void RefreshPositions()
        {
			var room = HospitalController.Instance.Active.BreakRoom;
			// Queue position i snaps to point i of the first path, so that path needs at least as
			// many points as the queue has NPCs.
			var points = AnimationContainer.Instance.GetAllPathsForRoom("waitingqueue", room.Data.IsLeft ? "left" : "right");
            if(points[0] != null)
            {
                for (int i = 0; i < this.data.Count; i++)
                {
                    var npc = (data[i] as DoctorData).Parent;
                    if (!npc.isActiveAndEnabled)
                    {
                        // Queued NPCs may be inactive, so they are re-enabled before snapping.
                        npc.gameObject.SetActive(true);
                    }
                    npc.SnapTo(points[0].Points[i]);
                }
            }
        }

        public IEnumerator<NPCData> GetEnumerator()
        {
            return data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return data.GetEnumerator();
        }

        public delegate void WaitingQueueCallback(NPCData npcData);

        /// <summary>
        /// Whatever type recovered, the head of the queue is removed, which fires Removed.
        /// </summary>
        private void OnDoctorRecovered(Type type)
        {
            if(data.Count == 0)
            {
                return;
            }
            Remove(firstInList);
        }

        #region ISerializationCallbackReceiver
        [NonSerialized] private List<NPCData> _data;
        [HideInInspector] [SerializeField] private JsonableList json;
        [HideInInspector] [SerializeField] private bool show;

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// The live list is rebuilt from the json mirror; unsubscribing before subscribing keeps
        /// Doctor.Recovered from calling this queue twice.
        /// </summary>
        public void OnAfterDeserialize()
        {
            data.Clear();
            data.AddRange(json.GetItems<NPCData>());
            Doctor.Recovered -= OnDoctorRecovered;
            Doctor.Recovered += OnDoctorRecovered;
        }
        #endregion
        [NonSerialized] private bool loaded;
    }
}
