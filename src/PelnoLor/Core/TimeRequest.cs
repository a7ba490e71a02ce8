/*
 * Sends a time request. When this request succeeds, it parses the JSON result into a TimeStamp,
 * which exposes the date and time parts and builds a DateTime on demand.
 */
using System;
using UnityEngine;

namespace PelnoLor.Core
{
    public class TimeRequest : Connection.ConnectionRequest
    {
        public TimeRequest(MonoBehaviour coroutineHolder) : base(coroutineHolder, "203.0.113.10", "http://time.example/trans/dungeonMatchTimer.php")
        {
            OnConnection += OnRequestEvent;
        }

        private void OnRequestEvent(object sender, Connection.ConnectionEventArgs ce)
        {
            // The shared connection event also fires for other requests, and those are ignored
            // here.
            if (sender != this)
                return;

            if (ce.Message == Connection.ConnectionTypes.Succeeded)
            {
                TimeStamp newTimeStamp = JsonUtility.FromJson<TimeStamp>(ce.Result);
            }
        }
    }

    [Serializable]
    public class TimeStamp
    {
        /// <summary>
        /// The JSON keys are the field names d, m, y, h, i and s; any missing key leaves 0.
        /// </summary>
        [SerializeField]
        int d = 0;
        [SerializeField]
        int m = 0;
        [SerializeField]
        int y = 0;

        [SerializeField]
        int h = 0;
        [SerializeField]
        int i = 0;
        [SerializeField]
        int s = 0;

        DateTime dateTime;


        public int Day
        {
            get { return d; }
        }

        public int Month
        {
            get { return m; }
        }

        public int Year
        {
            get { return y; }
        }

        public int Hour
        {
            get { return h; }
        }

        public int Minute
        {
            get { return i; }
        }

        public int Second
        {
            get { return s; }
        }

        public DateTime DateTime
        {
            get
            {
                // The DateTime is built once and cached. The parts must form a valid date, because
                // the DateTime constructor throws on values such as month 0.
                if (dateTime == default(DateTime))
                {
                    dateTime = new DateTime(Year, Month, Day, Hour, Minute, Second);
                }

                return dateTime;
            }
        }
    }
}
