namespace NonPlayerCharacter
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using PelnoLor;
    using Alvario.Modules.Processes;
    using PelnoLor.Processes;

    /// <summary>
    /// The base class of all kind of npc's. Every npcs data class
    /// has to derive from this to guarante minimum logic and methods.
    /// </summary>
    [Serializable]
    public abstract class NPCData : INonPlayerCharacter, ISerializationCallbackReceiver
    {
        #region static

        /// <summary>
        /// Delegate to wrap calls on changed npcs.
        /// </summary>
        /// <param name="data"></param>
        public delegate void NPCDataEvent(NPCData data);

        /// <summary>
        /// A shared list of all given identifiers.
        /// </summary>
        private static List<int> usedIdentifiers;

        #endregion

        #region fields, backed in Unity

        /// <summary>
        /// Instance backing field for <see cref="Identifier"/>.
        /// </summary>
        [SerializeField]
        private int identifier;

        /// <summary>
        /// Instance backing field for <see cref="Name"/>.
        /// </summary>
        [SerializeField]
        private string name;

        [SerializeField]
        private string type;

        /// <summary>
        /// Instance backing field for <see cref="Holder"/>.
        /// </summary>
        [SerializeField]
        private int holderIdentifier;

        /// <summary>
        /// Instance backing field for <see cref="Slot"/>.
        /// </summary>
        [SerializeField]
        private int slotIndex;

        [SerializeField]
        private NPCGenders gender;

        /// <summary>
        /// Instance backing field for <see cref="Age"/>.
        /// </summary>
        [SerializeField]
        private NPCAge age;

        /// <summary>
        /// Instance backing field for <see cref="Position"/>.
        /// </summary>
        [SerializeField]
        private Vector3 position;

        /// <summary>
        /// Instance backing field for <see cref="FollowOffset"/>.
        /// </summary>
        [SerializeField]
        private Vector3 followOffset;

        /// <summary>
        /// Instance backing field for <see cref="Skin"/>.
        /// </summary>
        [SerializeField]
        private string skinName;

        /// <summary>
        /// Instance backing field for <see cref="Processor"/>.
        /// </summary>
        [SerializeField]
        private Processor processor;

        #endregion
        #region field, not serialized

        /// <summary>
        /// Instance backing field for <see cref="Holder"/>.
        /// </summary>
        [NonSerialized]
        private NPCHolderData holder;

        /// <summary>
        /// Indicates whether we started listening.
        /// </summary>
        [NonSerialized]
        private bool initializedListening;
        #endregion

        [SerializeField]
        private string assignedAt;

        /// <summary>
        /// Creates a new <see cref="NPCData"/>.
        /// </summary>
        /// <param name="gender">The gender to set.</param>
        /// <param name="age">The NPCAge to set.</param>
        public NPCData(NPCGenders gender, NPCAge age)
        {
            this.assignedAt = new DateTime().ToString();

            this.name = NamesContainer.Instance.Generate(gender);
            this.Identifier = NPCData.FindUniqueIdentifier(GameUtility.Random(0, 65536));
            NPCData.usedIdentifiers.Add(this.Identifier);
            this.gender = gender;
            this.age = age;
            this.type = this.GetType().Name.Replace("Data", string.Empty).ToLower();

            if (this.processor == null)
            {
                this.processor = new Processor();
            }

            this.InitializeListeners();
        }

        /// <summary>
        /// Occures when the NPCData has changed in one way or another.
        /// </summary>
        public event NPCDataEvent HasChanged;

        /// <summary>
        /// Invoked when the npc is attached to a specific holder.
        /// </summary>
        public event NPCDataEvent AttachedToHolder;

        /// <summary>
        /// Invoked when the npc is removed from a specific holder.
        /// </summary>
        public event NPCDataEvent RemovedFromHolder;

        /// <summary>
        /// Invoked when another <see cref="NPC"/> entered the same room.
        /// </summary>
        public event NPCDataEvent OtherEnteredRoom;

        /// <summary>
        /// Invoked when the NPC position has changed a lot.
        /// </summary>
        public event NPCDataEvent PositionChanged;

        /// <summary>
        /// Gets or sets a reference to the parent <see cref="NPC"/> instance.
        /// </summary>
        public NPC Parent { get; set; }

        #region Public properties

        /// <summary>
        /// Gets a readonly string which represents this Character Name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets whether this npc refers to a <see cref="PatientData"/> typed npc.
        /// </summary>
        public bool IsPatient
        {
            get { return this.type == "patient"; }
        }

        /// <summary>
        /// Gets whether this npc refers to a <see cref="DoctorData"/> typed npc.
        /// </summary>
        public bool IsDoctor
        {
            get { return this.type == "doctor"; }
        }

        /// <summary>
        /// Gets whether this npc refers to a <see cref="NurseData"/> typed npc.
        /// </summary>
        public bool IsNurse
        {
            get { return this.type == "nurse"; }
        }

        /// <summary>
        /// Gets a readonly id for this <see cref="NPCData"/>.
        /// </summary>
        public int Identifier
        {
            get
            {
                return this.identifier;
            }

            private set
            {
                this.identifier = value;
            }
        }

        /// <summary>
        /// Gets a reference to the <see cref="NPCHolderData"/> this npc resides in.
        /// </summary>
        public NPCHolderData Holder
        {
            get
            {
                return this.holder;
            }

            private set
            {
                this.holder = value;
                this.holderIdentifier = this.holder != null ? this.holder.Identifier : -1;
            }
        }

        /// <summary>
        /// Gets the index of the <see cref="NPCHolderData"/> this npc resides in.
        /// </summary>
        public int Slot
        {
            get
            {
                return this.slotIndex;
            }

            private set
            {
                this.slotIndex = value;
            }
        }

        /// <summary>
        /// Gets the readonly processor of this <see cref="NPCData"/> instance.
        /// </summary>
        public IProcessor<Process> Processor
        {
            get
            {
                return this.processor;
            }
        }

        /// <summary>
        /// Gets the type of this npc without the ending <c>Data</c> and having it to lowercase.
        /// </summary>
        public string Type
        {
            get
            {
                return this.type;
            }

            private set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Gets the age of our npc.
        /// </summary>
        public NPCAge Age
        {
            get { return this.age; }
        }

        /// <summary>
        /// Gets the <see cref="NPCGender"/> of this NPC.
        /// </summary>
        public NPCGenders Gender
        {
            get { return this.gender; }
        }

        /// <summary>
        /// Gets or sets the position of an npc.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return this.position;
            }
            
            set
            {
                var tempDistance = Mathf.Sqrt((this.position - value).sqrMagnitude);
                
                // We only allow changes of the position if the different is bigger than
                // an acceptable epsilon (otherwise this is calling a lot).
                if (tempDistance >= 0.00125f)
                {
                    this.position = value;

                    if (this.PositionChanged != null)
                    {
                        this.PositionChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets an offset vector, which is used to offset the camera when
        /// working with a <see cref="Follower"/>.
        /// </summary>
        public Vector3 FollowOffset
        {
            get
            {
                return this.followOffset;
            }
            
            set
            {
                this.followOffset = value;
            }
        }

        /// <summary>
        /// Gets a string that is a reference to the skin used.
        /// </summary>
        public string Skin
        {
            get
            {
                return this.skinName;
            }

            protected set
            {
                this.skinName = value;
            }
        }

        /// <summary>
        /// Gets the date since which this NPCData contains in NPC
        /// </summary>
        public DateTime AssignedAt
        {
            get
            {
                return DateTime.Parse(this.assignedAt);
            }
        }

        #endregion

        /// <summary>
        /// Registers the required events thus changed can be invoked.
        /// </summary>
        public void InitializeListeners()
        {
            if (this.initializedListening == true)
            {
                return;
            }

            // Hook into the processor
            this.Processor.Added += (sender, process) =>
            {
                this.ListenTo(process);
                this.FireChanged();
            };

            this.Processor.Removed += (sender, process) =>
            {
                process.Started -= this.OnProcessEvent;
                process.Ended -= this.OnProcessEvent;
                this.FireChanged();
            };

            foreach (var process in this.Processor)
            {
                this.ListenTo(process);
            }
            
            this.initializedListening = true;
        }

        private void ListenTo(Process process)
        {
            if (process is ICollectable)
            {
                (process as ICollectable).Collected += OnCollectableEvent;
            }

            if (process is ActivityProcess)
            {
                var tempActivityProcess = process as ActivityProcess;

                tempActivityProcess.ActivityEnded += OnActivityEvent;
                tempActivityProcess.ActivityCollected += OnActivityEvent;
            }

            process.Started += this.OnProcessEvent;
            process.Ended += this.OnProcessEvent;
        }

        /// <summary>
        /// Finds a unique identifier usable for a <see cref="NPCData"/>.
        /// </summary>
        /// <param name="identifier">An identifier to start finding one</param>
        /// <returns>An unused identifier.</returns>
        private static int FindUniqueIdentifier(int identifier = -1)
        {
            if (NPCData.usedIdentifiers == null)
            {
                NPCData.usedIdentifiers = new List<int>();
            }

            System.Random tempRandom = new System.Random(DateTime.UtcNow.Millisecond);

            // Keep going until we get an unused identifier.
            while (NPCData.usedIdentifiers.Contains(identifier))
            {
                identifier = tempRandom.Next(int.MinValue + 1, int.MaxValue - 1);
            }

            return identifier;
        }

        /// <summary>
        /// Sets the date of getting assign to room
        /// </summary>
        /// <param name="time"></param>
        public void SetArrivalTime(DateTime time)
        {
            this.assignedAt = time.ToString();
            this.FireChanged();
        }

        /// <summary>
        /// Compares this equality against another object.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>Whether both are equal.</returns>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is NPCData)
            {
                return this.Identifier == (obj as NPCData).Identifier;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Calculates the hash code for this NPCData.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return this.Identifier.GetHashCode();
        }

        /// <summary>
        /// Attaches this npc to the a <see cref="NPCHolderData"/> instance.
        /// </summary>
        /// <param name="holder">The holder.</param>
        public void AttachTo(NPCHolderData holder)
        {
            this.Holder = holder;
            this.Slot = holder.Slots.TypeIndexOf(this);
            this.FireAttachedToHolder();
            this.FireChanged();
        }

        /// <summary>
        /// Removes the npc that is attached to the <see cref="holder"/> instance.
        /// </summary>
        public void RemoveFrom()
        {
            this.Slot = this.holder.Slots.TypeIndexOf(this);
            this.Holder = null;
            this.FireRemovedFromHolder();
            this.FireChanged();
        }

        /// <summary>
        /// Handles process events.
        /// </summary>
        /// <param name="process"></param>
        private void OnProcessEvent(Process p)
        {
            this.FireChanged();
        }

        /// <summary>
        /// Events when a activity event happens
        /// </summary>
        /// <param name="p"></param>
        private void OnActivityEvent(Process p)
        {
            this.FireChanged();
        }

        /// <summary>
        /// EVents when a collectable happens
        /// </summary>
        /// <param name="c"></param>
        private void OnCollectableEvent(ICollectable c)
        {
            this.FireChanged();
        }

        /// <summary>
        /// Fires when the <see cref="NPCData"/> is attached to a <see cref="NPCHolderData"/> instance.
        /// </summary>
        private void FireAttachedToHolder()
        {
            if (this.AttachedToHolder != null)
            {
                this.AttachedToHolder(this);
            }
        }

        /// <summary>
        /// Fires when the <see cref="NPCData"/> is removed from a <see cref="NPCHolderData"/> instance.
        /// </summary>
        private void FireRemovedFromHolder()
        {
            if (this.RemovedFromHolder != null)
            {
                this.RemovedFromHolder(this);
            }
        }

        /// <summary>
        /// Fires when an another <see cref="NPCData"/> entered the same room.
        /// </summary>
        /// <param name="other">The other <see cref="NPCData"/> which entered the same room.</param>
        public void FireOtherEnteredTheRoom(NPCData other)
        {
            if (this.OtherEnteredRoom != null)
            {
                this.OtherEnteredRoom(other);
            }
        }

        /// <summary>
        /// Invokes the events indicating a NPC data change.
        /// </summary>
        protected void FireChanged()
        {
            if (this.HasChanged != null)
            {
                this.HasChanged(this);
            }
        }

        #region ISerializationCallbackReceiver

        /// <summary>
        /// Handles, and pre-processes <see cref="NPCData"/> before serialization.
        /// </summary>
        public virtual void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Handles, and pre-processes <see cref="NPCData"/> after deserialization.
        /// </summary>
        public virtual void OnAfterDeserialize()
        {
            if (NPCData.usedIdentifiers == null)
            {
                NPCData.usedIdentifiers = new List<int>();
            }

            if (!NPCData.usedIdentifiers.Contains(this.identifier))
            {
                NPCData.usedIdentifiers.Add(this.identifier);
            }

            this.InitializeListeners();
        }

        #endregion
    }
}
