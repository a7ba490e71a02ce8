/*
 * Sends purchase, hard-currency spend and room-swap events to Unity Analytics as custom events.
 * Each event is tagged with the current player's UserId and Level. Every call is also written to
 * the console while the static log flag is true. Access goes through the lazily created Instance,
 * and Initialize only sets a once-only flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace PelnoLor.Core
{
    public class TrackingHandler
    {
        private static TrackingHandler unique;
        private static bool isInitialized = false;
        private static bool log = true;

        private TrackingHandler() { }

        public static TrackingHandler Instance
        {
            get
            {
                if (unique == null)
                {
                    unique = new TrackingHandler();
                }

                return unique;
            }
        }

        public void Initialize()
        {
            if (isInitialized)
                return;

            isInitialized = true;
        }

        public void Track(string package)
        {
            Events e = Events.Purchased;

            // The event type is chosen by suffix, ignoring case: "Gems_Sale" becomes
            // PurchasedSale, while "Gems" stays Purchased.
            if (package.ToLower().EndsWith("sale"))
                e = Events.PurchasedSale;

            Analytics.CustomEvent(e.ToString(), new Dictionary<string, object> { { "PackageId", package }, { "UserId", GameController.Instance.Player.UserId }, { "UserLevel", GameController.Instance.Player.Level } });
            if (log) Debug.Log("[TrackingHandler.Track(" + e.ToString() + " : " + package + ", " + GameController.Instance.Player.UserId + ", " + GameController.Instance.Player.Level +")]");
        }

        public void Track(string action, float value)
        {
            // Always reported as SpendHardCurrency, with the caller's action name and value.
            Analytics.CustomEvent(Events.SpendHardCurrency.ToString(), new Dictionary<string, object> { { "Action", action }, { "Value", value }, { "UserId", GameController.Instance.Player.UserId }, { "UserLevel", GameController.Instance.Player.Level } });
            if (log) Debug.Log("[TrackingHandler.Track(" + TrackingHandler.Events.SpendHardCurrency.ToString() + " : " + action + ", " + value + ", " + GameController.Instance.Player.UserId + ", " + GameController.Instance.Player.Level + ")]");
        }

        public void TrackSwappedRoom(int value, Currencies currency, int amount)
        {
            // TotalAmount is sent as amount minus one, so amount 5 is reported as 4 in both the
            // event and the log line.
            Analytics.CustomEvent(Events.SwappedRoom.ToString(), new Dictionary<string, object> { { "Value", value }, { "Currency", currency.ToString() }, { "TotalAmount", amount - 1 }, { "UserId", GameController.Instance.Player.UserId }, { "UserLevel", GameController.Instance.Player.Level } });
            if (log) Debug.Log("[TrackingHandler.Track(" + TrackingHandler.Events.SwappedRoom.ToString() + " : " + value + ", " + currency + ", " + (amount - 1) + ", " + GameController.Instance.Player.UserId + ", " + GameController.Instance.Player.Level + ")]");
        }

        /// <summary>
        /// The enum names are sent as written, as the analytics event names.
        /// </summary>
        public enum Events { Purchased, PurchasedSale, SpendHardCurrency, SwappedRoom }
    }
}
