/*
 * Schedules and cancels local device notifications as a module and reports failures through an
 * event rather than through return values.
 */
using System;


using Alvario.Modules.Core;

namespace Alvario.Modules.Notifications
{
    /// <summary>
    /// Cancelling takes the same notification type that scheduling does. Handlers attached to
    /// ErrorHandler only see errors raised after they subscribe, so subscribe before scheduling.
    /// </summary>
    public interface INotificationModule : IModule
    {
        /// <summary>
        /// Will receive information about an error notification.
        /// </summary>
        event EventHandler<NotificationModuleEventArgs> ErrorHandler;

        /// <summary>
        /// Schedules the local notification.
        /// </summary>
        /// <param name="notification">Notification.</param>
        void ScheduleLocalNotification(AlvarioNotification notification);

        /// <summary>
        /// Cancels the local notification.
        /// </summary>
        /// <param name="notification">Notification.</param>
        void CancelLocalNotification(AlvarioNotification notification);

        /// <summary>
        /// Cancels all local notifications.
        /// </summary>
        void CancelAllLocalNotifications();

        /// <summary>
        /// Clears all notifications from the status bar. Works only for Android!
        /// </summary>
        void ClearAllNotifications();
    }
}
