/*
 * Holds one serializable booster's state: its name, whether it runs out by UTC time or by a count,
 * its remaining duration or count read from Constants, a stack count, and, for timed boosts, an
 * end time. Expand stacks another unit of the same kind, ReduceDuration counts down, and both
 * notify BoosterController.
 */
using System;
using PelnoLor.Prototype;
using UnityEngine;

namespace PelnoLor.Boosters
{
    [Serializable]
    public class BoosterData
    {
        [SerializeField] private string name;
        [SerializeField] private BoostType type;
        [SerializeField] private int duration;
        /// <summary>
        /// Kept as text for serialization; EndTime parses it on every read.
        /// </summary>
        [SerializeField] private string endTime;
        [SerializeField] private int stack;

        public BoosterData(Boosts type)
        {
            stack = 1;

            name = type.ToString();
            // A Money booster reads "MoneyBoostDuration", or "MoneyBoostNumber" when that key is
            // missing.
            duration = GetDurationFromConstants(type);
            this.type = GetBoostTypeFromBoosts(type);
            stack = 1;
            
            if (this.type.Equals(BoostType.byTime))
            {
                // Only timed boosts get an end time, set to now plus the duration in seconds.
                endTime = DateTime.UtcNow.AddSeconds(duration).ToString();
            }
        }

        public DateTime EndTime
        {
            get { return DateTime.Parse(endTime); }
        }

        public BoostType Type
        {
            get { return type; }
        }

        public string Name
        {
            get { return name; }
        }

        public int Duration
        {
            get { return duration; }
        }

        /// <summary>
        /// The duration of a single unit, recomputed from the name; callers multiply it by Stack to
        /// get the stacked total.
        /// </summary>
        public float ConstDuration
        {
            get { return GetDurationFromConstants(Name.ToEnum<Boosts>()); }
        }

        public bool IsActive
        {
            get
            {
                // Timed boosts compare the game's global time with the end time; count-based
                // boosts stay active while the count is above zero.
                if (Type.Equals(BoostType.byTime))
                {
                    return DateTime.Compare(GameController.Instance.GlobalTime, EndTime) < 0;
                }

                return duration > 0;
            }
        }

        public int Stack
        {
            get { return stack; }
        }

        private BoostType GetBoostTypeFromBoosts(Boosts type)
        {
            // AutoPin and Money count down by value; every other kind is timed.
            switch (type)
            {
                case Boosts.AutoPin:
                case Boosts.Money:
                    return BoostType.byValue;
                default: return BoostType.byTime;
            }
        }

        private int GetDurationFromConstants(Boosts type)
        {
            var key = type.ToString() + "BoostDuration";

            if (!Constants.Instance.Contains(key))
                key = type.ToString() + "BoostNumber";

            // The cast truncates any fractional constant.
            return (int) Constants.Instance.Get(key);
        }

        public void ReduceDuration(int amount = 1)
        {
            duration -= amount;
            BoosterController.Instance.FireChanged();
        }

        /// <summary>
        /// Adds one unit's worth: duration and stack grow, and a timed end time moves later from
        /// its current value rather than from now. An end time of 10:00 plus 300 seconds becomes
        /// 10:05.
        /// </summary>
        public void Expand(Boosts type)
        {
            duration += GetDurationFromConstants(type);
            stack++;
            
            if (this.type.Equals(BoostType.byTime))
            {
                endTime = EndTime.AddSeconds(GetDurationFromConstants(type)).ToString();
                
            }
            BoosterController.Instance.FireChanged();
        }

        public enum BoostType
        {
            byTime,
            byValue
        }
    }
}
