// Stand-in for Unity Analytics: Analytics records each call (name and parameters) in Recorded and logs it.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Each call is only stored and logged, and it always returns AnalyticsResult.Ok, while the
    /// real Unity Analytics sends it and can answer NotInitialized or AnalyticsDisabled.
    /// </summary>
    public static class Analytics
    {
        /// <summary>
        /// the stand-in's record of every call: (event name, parameters)
        /// </summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Recorded = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return Record(customEventName, new Dictionary<string, object>(eventData ?? new Dictionary<string, object>()));
        }

        public static AnalyticsResult SetUserId(string userId)
        {
            return Record("SetUserId", new Dictionary<string, object> { { "userId", userId } });
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            return Record("Transaction", new Dictionary<string, object> { { "productId", productId }, { "amount", amount }, { "currency", currency } });
        }

        private static AnalyticsResult Record(string name, IDictionary<string, object> data)
        {
            lock (Recorded)
            {
                Recorded.Add(new KeyValuePair<string, IDictionary<string, object>>(name, data));
            }

            var parts = new List<string>();
            foreach (var pair in data)
            {
                parts.Add(pair.Key + "=" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
            Debug.Log("[Analytics] " + name + " {" + string.Join(", ", parts) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
