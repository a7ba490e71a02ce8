/*
 * Drives NotificationModule against LocalNotification's static Scheduled and Cancelled
 * collections, which record what the module asked for. The constructor runs before each test and
 * clears those collections and the NotificationData pref, so earlier tests leave nothing behind.
 */
using System;
using Alvario.Modules.Notifications;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class NotificationTests
    {
        private static NotificationModule Create()
        {
            // OnRegister is called by hand because the module is created directly, not through
            // ModuleManager.
            var module = new GameObject("Notifications").AddComponent<NotificationModule>();
            module.OnRegister();
            return module;
        }

        public NotificationTests()
        {
            PlayerPrefs.DeleteKey("NotificationData");
            LocalNotification.Scheduled.Clear();
            LocalNotification.Cancelled.Clear();
        }

        [Fact]
        public void SchedulesAndCancelsNotifications()
        {
            var module = Create();
            module.ScheduleLocalNotification(new UniqueNotification { RequestCode = 7, FireDateTime = DateTime.UtcNow.AddHours(1), NotificationText = "Your patients are waiting" });
            module.ScheduleLocalNotification(new RepeatingNotification { RequestCode = 8, RepeatingInterval = TimeSpan.FromDays(1) });

            // The delay is measured a moment after the fire time was set an hour ahead, so it
            // falls just under 60 minutes.
            Assert.InRange(LocalNotification.Scheduled[7].Delay.TotalMinutes, 59, 60);
            Assert.Equal("Your patients are waiting", LocalNotification.Scheduled[7].Message);
            Assert.True(LocalNotification.Scheduled[8].Repeating);

            // Cancelling goes by RequestCode, so a UniqueNotification with code 8 removes the
            // repeating one.
            module.CancelLocalNotification(new UniqueNotification { RequestCode = 8 });
            Assert.False(LocalNotification.Scheduled.ContainsKey(8));

            module.CancelAllLocalNotifications();
            Assert.Empty(LocalNotification.Scheduled);
            Assert.False(PlayerPrefs.HasKey("NotificationData"));
        }

        [Fact]
        public void ScheduledCodesAreKeptForTheNextSession()
        {
            Create().ScheduleLocalNotification(new UniqueNotification { RequestCode = 9, FireDateTime = DateTime.UtcNow.AddMinutes(5) });

            // The second module never scheduled code 9, so cancelling it there shows that the
            // first module's codes were stored and read back.
            Create().CancelAllLocalNotifications();

            Assert.Contains(9, LocalNotification.Cancelled);
        }
    }
}
