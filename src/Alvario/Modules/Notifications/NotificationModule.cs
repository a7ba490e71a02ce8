/*
 * Schedules and cancels local notifications through LocalNotification while keeping a persisted
 * list of the request codes it scheduled. OnRegister loads that list from PlayerPrefs as JSON and
 * must run before any scheduling or cancel-all, since both use _data. ScheduleLocalNotification
 * dispatches on the runtime type, records the code, passes the notification on and saves the list.
 * CancelAllLocalNotifications cancels every recorded code and then deletes the stored list.
 */
using System;
using System.Collections.Generic;
using Alvario.Modules.Core;
using UnityEngine;

namespace Alvario.Modules.Notifications
{
    public class NotificationModule : MonoBehaviour, IModule,INotificationModule
    {
        /// <summary>
        /// Serialized as JSON under the PlayerPrefs key "NotificationData", with request codes held
        /// as ints.
        /// </summary>
        private class NotificationsData
        {
            public List<int>ScheduledNotifications = new List<int>();
        }

        private NotificationsData _data;
        
        public event EventHandler<NotificationModuleEventArgs> ErrorHandler;
        public void OnRegister()
        {
            if (PlayerPrefs.HasKey("NotificationData"))
            {
                _data = JsonUtility.FromJson<NotificationsData>(PlayerPrefs.GetString("NotificationData"));
            }
            else{ _data = new NotificationsData();}
            
            
            // This runs on every registration, and the loaded list of codes is left as it is.
            LocalNotification.ClearNotifications();
        }
        public void OnGameInitialized()
        {
        }

        public void Dispose()
        {
            
        }
        private void SendLocalNotification(RepeatingNotification notification)
        {
            // In the default unchecked context, uint values above int.MaxValue wrap to negative,
            // so 4294967295 becomes -1.
            var requestCode = (int) notification.RequestCode;
            // A code is recorded at most once, so rescheduling it does not grow the list.
            if (!_data.ScheduledNotifications.Contains(requestCode))
            {
                _data.ScheduledNotifications.Add(requestCode);
            }
            

            LocalNotification.SendRepeatingNotification(
                    requestCode,
                    notification.RepeatingInterval,
                    notification.TimeOut,
                    notification.ActionButtonText,
                    notification.NotificationText,
                    notification.BackgroundColor,
                    notification.badgeNumber,
                    !string.IsNullOrEmpty(notification.SoundName),
                    notification.Vibrate,
                    notification.ShowLight,
                    notification.IconBig,
                    notification.SoundName,
                    "default"
                )
            ;
            SaveNotifications();

        }

        private void SaveNotifications()
        {
           PlayerPrefs.SetString("NotificationData",JsonUtility.ToJson(_data));
        }

        private void SendLocalNotification(UniqueNotification notification)
        {
            var requestCode = (int) notification.RequestCode;
            
            if (!_data.ScheduledNotifications.Contains(requestCode))
            {
                _data.ScheduledNotifications.Add(requestCode);
            }
            
            ModuleLogger.Log(this,"Scheduling notification with request code "+requestCode);
            // The delay is FireDateTime minus the current UTC time, so FireDateTime is read as
            // UTC, and a past date gives a negative delay. Sound is enabled only when SoundName is
            // non-empty.
            LocalNotification.SendNotification(
                    requestCode,
                    notification.FireDateTime - DateTime.UtcNow,
                    notification.ActionButtonText,
                    notification.NotificationText,
                    notification.BackgroundColor,
                    notification.badgeNumber,
                    !string.IsNullOrEmpty(notification.SoundName),
                    notification.Vibrate,
                    notification.ShowLight,
                    notification.IconBig,
                    notification.SoundName,
                    "default"
                )
            ;
            
            SaveNotifications();
        }

        public void ScheduleLocalNotification(AlvarioNotification notification)
        {
             AddNotification(notification);
        }

        private void AddNotification(AlvarioNotification notification)
        {
            // UniqueNotification is tested first. Any other type, including a plain
            // AlvarioNotification, only raises ErrorHandler and is neither recorded nor saved.
            var uniqueNotification = notification as UniqueNotification;
            if (uniqueNotification != null)
            {
                SendLocalNotification(uniqueNotification);
            }
            else
            {
                var repeatingNotification = notification as RepeatingNotification;
                if (repeatingNotification != null)
                {
                    SendLocalNotification(repeatingNotification);
                }
                else
                {
                    // The local copy prevents a null call if the last subscriber leaves between
                    // the check and the invocation.
                    var handler = ErrorHandler;
                    if (handler != null)
                    {
                        handler(this, new NotificationModuleEventArgs { ErrorMsg = "Unsupported notification type" });
                    }
                }
            }
        }

        /// <summary>
        /// Only the platform cancel is made, so the code stays in _data and
        /// CancelAllLocalNotifications cancels it again later.
        /// </summary>
        public void CancelLocalNotification(AlvarioNotification notification)
        {
            LocalNotification.CancelNotification((int) notification.RequestCode);
        }

        public void CancelLocalNotification(uint requestCode)
        {
            LocalNotification.CancelNotification((int) requestCode);
        }


        public void CancelAllLocalNotifications()
        {
            // After the cancels, the in-memory list is emptied and the key deleted, so the next
            // OnRegister starts empty.
            foreach (var requestCode in _data.ScheduledNotifications)
            {
                LocalNotification.CancelNotification(requestCode);
            }
            _data.ScheduledNotifications.Clear();
            PlayerPrefs.DeleteKey("NotificationData");
        }

        /// <summary>
        /// Recorded codes are not touched, so later cancellations still use them.
        /// </summary>
        public void ClearAllNotifications()
        {
            LocalNotification.ClearNotifications();
        }
    }
    

    public class NotificationModuleEventArgs : EventArgs
    {
        public string ErrorMsg;
    }
}
