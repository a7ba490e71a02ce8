/*
 * Data objects describing a local notification, with one subclass for a single fire time and one
 * for a repeating interval with a timeout.
 */
using System;
using UnityEngine;

namespace Alvario.Modules.Notifications
{
    public class AlvarioNotification
    {
        /// <summary>
        /// Only IconBig has an initializer, so the other strings start as null.
        /// </summary>
        public string ActionButtonText,NotificationText,ImagePath,IconBig = "app_icon", SoundName;
        public Color BackgroundColor = new Color(0,0,0,0);
        public int badgeNumber;
        public bool Vibrate,ShowLight;
        public uint RequestCode;
        
        
    }
    public class RepeatingNotification : AlvarioNotification
    {
        public TimeSpan RepeatingInterval;
        public TimeSpan TimeOut;

    }
    public class UniqueNotification : AlvarioNotification
    {
        public DateTime FireDateTime;
    }
}
