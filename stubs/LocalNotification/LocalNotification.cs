// Stand-in for the LocalNotification plugin (device local notifications): records what is scheduled, cancelled and cleared; nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public class Entry
    {
        public int Id;
        public TimeSpan Delay;
        public TimeSpan Interval;
        public TimeSpan Timeout;
        public bool Repeating;
        public string Title;
        public string Message;
        public string Channel;
    }

    /// <summary>Notifications scheduled and not cancelled, by id.</summary>
    public static readonly Dictionary<int, Entry> Scheduled = new Dictionary<int, Entry>();

    /// <summary>Ids passed to CancelNotification, in order.</summary>
    public static readonly List<int> Cancelled = new List<int>();

    /// <summary>How often the status bar was cleared.</summary>
    public static int ClearCount;

    /// <summary>
    /// The colour, badge, sound, vibration, light and icon arguments are ignored and not stored in
    /// the Entry, whereas the plugin applies them to the notification it shows.
    /// </summary>
    public static void SendNotification(int id, TimeSpan delay, string title, string message, Color bgColor, int badgeNumber, bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel)
    {
        Scheduled[id] = new Entry { Id = id, Delay = delay, Title = title, Message = message, Channel = channel };
        Debug.Log("[LocalNotification] scheduled " + id + " in " + delay + ": " + message);
    }

    public static void SendRepeatingNotification(int id, TimeSpan interval, TimeSpan timeout, string title, string message, Color bgColor, int badgeNumber, bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel)
    {
        Scheduled[id] = new Entry { Id = id, Interval = interval, Timeout = timeout, Repeating = true, Title = title, Message = message, Channel = channel };
        Debug.Log("[LocalNotification] scheduled repeating " + id + " every " + interval + ": " + message);
    }

    public static void CancelNotification(int id)
    {
        Scheduled.Remove(id);
        Cancelled.Add(id);
        Debug.Log("[LocalNotification] cancelled " + id);
    }

    public static void ClearNotifications()
    {
        ClearCount++;
    }
}
