using System;
using System.Collections.Generic;
using System.Linq;
using BrideMex.Messaging.ServiceModel.Notify;
using CaltaVex.Models.Server.Notifications;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.ViewModels;
using ServiceStack.Text;
using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// NotificationsViewModel (list, polling, mark read) does not load here: its popup view model
    /// touches WPF types in its constructor. Its count and broadcast rules live in
    /// GlobalNotificationsViewModel and NotificationViewModel, which are tested through the
    /// messages it passes them.
    /// </summary>
    [Collection("Program")]
    public class NotificationTests
    {
        [Fact]
        public void TypesFromTwentyAreGlobalAndOnlyTheWarningStaysOnTop()
        {
            foreach (int type in new[] { 0, 1, 2, 19 })
            {
                Assert.False(new Notification { Type = type }.IsGlobal());
                Assert.False(new NotificationViewModel(new DdNotification { Type = type }).IsGlobal());
            }
            foreach (int type in new[] { 20, 21, 30 })
            {
                Assert.True(new Notification { Type = type }.IsGlobal());
                Assert.True(new NotificationViewModel(new DdNotification { Type = type }).IsGlobal());
                Assert.Equal(type == 20, new Notification { Type = type }.IsGlobalAlwaysTop());
                Assert.Equal(type == 20, new NotificationViewModel(new DdNotification { Type = type }).IsGlobalAlwaysTop());
            }
            Assert.False(((Notification)null).IsGlobal());
            Assert.False(((INotificationType)null).IsGlobalAlwaysTop());
        }

        /// <summary>A poll's answer as the JSON client reads it (ServiceStack dates are UTC "/Date(ms)/").</summary>
        [Fact]
        public void APollReplacesTheBroadcastsTakesTheServersCountAndFlagsExpiredOnes()
        {
            var globals = new GlobalNotificationsViewModel();
            globals.TryAdd(new Notification { Id = "old", Type = 21 });
            string past = "\\/Date(946684800000)\\/", future = "\\/Date(4102444800000)\\/";
            var res = JsonSerializer.DeserializeFromString<ClientNotificationsResponse>(
                "{\"GlobalCount\":5,\"Globals\":[" +
                "{\"Id\":\"w\",\"Type\":20,\"Priority\":3,\"ExpiresUtc\":\"" + past + "\"}," +
                "{\"Id\":\"i\",\"Type\":21,\"Viewed\":true,\"ExpiresUtc\":\"" + future + "\"}," +
                "{\"Id\":\"n\",\"Type\":21,\"Priority\":2,\"Viewed\":true}]}");

            globals.Refresh(res);

            Assert.Equal(new[] { "w", "i", "n" }, globals.Notifications.Select(n => n.Id));
            Assert.Equal(5, globals.Count);
            Assert.Equal(new[] { "w" }, globals.Warnings.Select(n => n.Id));
            Assert.True(globals.HasWarnings);
            Assert.Equal(new[] { true, false, false }, globals.Notifications.Select(n => n.IsExpired));
            // Priority bit 1 asks for dismissal, bit 2 for support; a viewed notice dims unless it needs support.
            Assert.True(globals.Notifications[0].RequireDismiss && globals.Notifications[0].RequireSupport);
            Assert.Equal(new[] { "#333", "#ddd", "#333" }, globals.Notifications.Select(n => n.Foreground));
            // Only a UTC expiry counts.
            Assert.False(new DdNotification { ExpiresUtc = DateTime.Now.AddDays(-1) }.IsExpired());

            globals.Refresh(null);
            Assert.Equal(3, globals.Notifications.Count);
            var changed = new List<string>();
            globals.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            globals.Refresh(new ClientNotificationsResponse { GlobalCount = 1 });
            Assert.Empty(globals.Notifications);
            Assert.Equal(1, globals.Count);
            Assert.False(globals.HasWarnings);
            Assert.Contains("HasWarnings", changed);
        }

        [Fact]
        public void PushedBroadcastsCountOnceAndExpiringOrReadingAllNeverGoesBelowZero()
        {
            var globals = new GlobalNotificationsViewModel();

            Assert.False(globals.TryAdd(new Notification { Id = "t", Type = 1 }));
            Assert.True(globals.TryAdd(new Notification { Id = "a", Type = 20, ExpiresUtc = DateTime.UtcNow.AddDays(-1) }));
            Assert.True(globals.TryAdd(new Notification { Id = "a", Type = 20 }));
            Assert.True(globals.TryAdd(new Notification { Id = "b", Type = 21 }));
            Assert.Equal(2, globals.Count);
            Assert.Equal(new[] { "a", "b" }, globals.Notifications.Select(n => n.Id));
            Assert.True(globals.Notifications[0].IsExpired);

            Assert.True(globals.TryRead("b"));
            Assert.False(globals.TryRead("x"));
            Assert.True(globals.Notifications[1].Viewed);
            Assert.Equal(2, globals.Count);

            Assert.False(globals.Expired("x"));
            Assert.True(globals.Expired("a"));
            Assert.Equal(1, globals.Count);
            globals.Count = 0;
            Assert.True(globals.Expired("b"));
            Assert.Equal(0, globals.Count);
            Assert.False(globals.Expired("b"));

            globals.TryAdd(new Notification { Id = "c", Type = 20 });
            globals.ReadAll();
            Assert.Equal(0, globals.Count);
            Assert.True(globals.Notifications.All(n => n.Viewed));
            globals.Count = -3;
            Assert.Equal(0, globals.Count);
        }
    }
}
