// Stand-in for the TUNE tracking SDK: Tune records each call in Recorded and logs it; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace TuneSDK
{
    /// <summary>
    /// Each public method only turns its arguments into text for Record; unlike the real SDK, none
    /// of them sets or measures anything.
    /// </summary>
    public static class Tune
    {
        /// <summary>
        /// the stand-in's record of every call, as text (e.g. "MeasureEvent(level_achieved, level=3)")
        /// </summary>
        public static readonly List<string> Recorded = new List<string>();

        public static void Init(string advertiserId, string conversionKey)
        {
            // conversionKey is ignored; the real SDK initializes with it.
            Record("Init(" + advertiserId + ")");
        }

        public static void SetUserId(string userId)
        {
            Record("SetUserId(" + userId + ")");
        }

        public static void SetPackageName(string packageName)
        {
            Record("SetPackageName(" + packageName + ")");
        }

        public static void SetExistingUser(bool existingUser)
        {
            Record("SetExistingUser(" + existingUser + ")");
        }

        public static void AutomateIapEventMeasurement(bool automate)
        {
            Record("AutomateIapEventMeasurement(" + automate + ")");
        }

        public static void MeasureSession()
        {
            Record("MeasureSession()");
        }

        public static void MeasureEvent(TuneEvent tuneEvent)
        {
            var text = tuneEvent.name;
            if (tuneEvent.level.HasValue)
            {
                text += ", level=" + tuneEvent.level.Value;
            }
            if (tuneEvent.revenue.HasValue)
            {
                text += ", revenue=" + tuneEvent.revenue.Value + " " + tuneEvent.currencyCode;
            }
            Record("MeasureEvent(" + text + ")");
        }

        private static void Record(string call)
        {
            lock (Recorded)
            {
                Recorded.Add(call);
            }
            Debug.Log("[TUNE] " + call);
        }
    }
}
