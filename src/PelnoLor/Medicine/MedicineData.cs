/*
 * Serializable record of a medicine produced in a room: its prototype, quality, producing room id,
 * amount and reward flag, plus the Production processes attached to it. AddProcess makes a process
 * Current, appends it to the list and raises Added; RemoveProcess removes it from the list and
 * raises Removed. Find, OfType and FirstOrDefault look only at Current, while enumeration and
 * Count use the list. The list is marked NonSerialized, so only Current is written by Unity's
 * serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelnoLor.Medicine
{
    using Hospital;
    using Processes;
    using Prototype;
    using UI;
    using UnityEngine;

    

    [Serializable]
    public sealed class MedicineData : IMedicineData, Alvario.Modules.Processes.IProcessor<Production>, IEnumerable<Production>
    {

        [SerializeField]
        private Prototype.Medicine prototype;

        [SerializeField]
        private MedicineQuality quality;

        [SerializeField]
        private int producingRoomIdentifier;

        [SerializeField]
        private Production current;

        [SerializeField]
        private int amount;

        [SerializeField]
        private bool isReward;

        /// <summary>
        /// Not serialized; Count and RemoveProcess both allow for it being null.
        /// </summary>
        [NonSerialized]
        private List<Production> processes = new List<Production>();

        public MedicineData(int producingRoomIdentifier, Prototype.Medicine medicine, MedicineQuality medQuality, int amount)
        {
            this.producingRoomIdentifier = producingRoomIdentifier;
            this.prototype = medicine;
            this.quality = medQuality;
            this.amount = amount;
            this.processes = new List<Production>();
        }
        #region events
        public event Alvario.Modules.Processes.ProcessorEvent Added;
        public event Alvario.Modules.Processes.ProcessorEvent Removed;
        #endregion

        #region properties

        public Prototype.Medicine Prototype
        {
            get { return this.prototype; }
        }

        public MedicineQuality Quality
        {
            get { return quality; }
        }

        public int ProducingRoomIdentifier
        {
            get { return this.producingRoomIdentifier; }
        }

        public Production Current
        {
            get { return this.current; }
            private set { this.current = value; }
        }

        public int Amount
        {
            get { return this.amount; }
            set { this.amount = value; }
        }

        public bool IsReward
        {
            get { return this.isReward; }
            set { this.isReward = value; }
        }

        public float ProductionTime
        {
            get
            {
                // Needs a room with a matching RoomId in the active hospital, because room.Data is
                // read in the formula below.
                var room = HospitalController.Instance.Active.Rooms.Where(r => r.Data.RoomId == this.Prototype.ProductionRoom).FirstOrDefault();

                // time = base * modifier * (1 + SlotTimeModifier * level); for example, base 60,
                // modifier 1, SlotTimeModifier 0.1 and level 2 give 60 + 60 * 0.2 = 72.
                return Prototype.BaseProductionTime * this.Quality.ProductionTimeModifier + Prototype.BaseProductionTime * this.Quality.ProductionTimeModifier * (PelnoLor.Prototype.Constants.Instance.Get("SlotTimeModifier") * room.Data.ProductionLevel);
            }
        }

        private float productionPrice
        {
            get
            {
                // For example, a base price of 10 with a modifier of 1.5 gives 15.
                return Quality.BaseProductionPrice * this.Prototype.ProductionPriceModifier;
            }
        }
        public Price Price
        {
            get
            {
                if (this.price == null)
                {
                    // Built on first access and reused afterwards, with the currency found from
                    // the quality's ProductionPriceCurrency text.
                    this.price = new Price(EnumExtension.FindEnumValue<Currencies>(typeof(Currencies), Quality.ProductionPriceCurrency, false), this.productionPrice);

                }
                return this.price;
            }
        }

        private Price price = null;

        public int Count { get { return this.processes == null ? 0 : this.processes.Count; } }

        /// <summary>
        /// True once the player's level reaches the production room's unlock level; an equal level
        /// counts.
        /// </summary>
        public bool IsUnlocked { get { return GameController.Instance.Player.Level >= Prototypes.Instance.Get<Room>(Prototype.ProductionRoom).UnlockLevel; } }
        #endregion

        public void RemoveProcess(Production process)
        {
            if (processes == null)
            {
                return;
            }
            // Contains also matches Current, but only the list entry is removed and Current keeps
            // the process.
            if (this.Contains(process))
            {
                this.processes.Remove(process);
                if (this.Removed != null)
                {
                    this.Removed(this, process);
                }
            }
        }

        public bool Contains(Production process)
        {
            return this.Current == process || this.processes.Contains(process);
        }

        public Production Find(int id)
        {
            // Only Current is checked; list entries other than Current are never found here.
            return this.Current.Id == id ? this.Current : null;
        }

        public void AddProcess(Production process)
        {
            // Null, or the process that is already Current, is ignored; an older process can still
            // be added again and appear twice in the list.
            if (process == null || process == this.Current) return;

            this.Current = process;
            this.processes.Add(process);
            if (this.Added != null)
            {
                this.Added(this, process);
            }
        }

        public U[] OfType<U>() where U : Production
        {
            // Returns a one-element array holding Current cast to U, with null in that slot when
            // Current is not a U.
            return new[] { this.Current as U };
        }

        public U FirstOrDefault<U>() where U : Production
        {
            return this.Current as U;
        }

        public IEnumerator<Production> GetEnumerator()
        {
            return this.processes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.processes.GetEnumerator();
        }

        public override string ToString()
        {
            return "" + this.GetType().Name + "(Prototype.Id = " + this.Prototype.Id + ", Quality = " + Quality.Value + ", ProducingRoom = " + ProducingRoomIdentifier + ")";
        }
    }
}
