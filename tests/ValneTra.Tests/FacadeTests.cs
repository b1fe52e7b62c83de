/*
 * Tests the business layer's Facade directly, with no screen, against a ServerFixture: login
 * online and offline, tracker refresh, modes and geofences, push tokens and notifications, and
 * log-out. xUnit builds a new instance for each test, so each test gets its own ServerFixture from
 * the field initializer, disposed afterwards by Dispose, while every test uses the one shared
 * Facade.Instance. Effects on the server are checked through server.Tracker, and effects on the
 * device through the database file in server.Folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using ValneTra.BusinessLayer;
using ValneTra.ServiceAccessLayer;
using Xunit;

namespace ValneTra.Tests
{
    public class FacadeTests : IDisposable
    {
        private readonly ServerFixture server = new ServerFixture();
        private readonly Facade facade = Facade.Instance;

        public void Dispose()
        {
            this.server.Dispose();
        }

        [Fact]
        public async Task LogInAcceptsTheRightPasswordOnly()
        {
            // A failed login gives false rather than an exception, and the same refusal holds
            // after a successful login, so being logged in does not let a wrong password through.
            Assert.False(await this.facade.LogInAsync(ServerFixture.Mail, "wrong"));
            Assert.Null(this.facade.GetCurrentUser());

            Assert.True(await this.facade.LogInAsync(ServerFixture.Mail, ServerFixture.Pass));
            Assert.Equal("Anna Berg", this.facade.GetCurrentUser().Name);

            Assert.False(await this.facade.LogInAsync(ServerFixture.Mail, "wrong"));
        }

        [Fact]
        public async Task LogInWithTheServerDownIsNoInternet()
        {
            this.server.StopServer();

            // With the server unreachable, the login throws InternetUnavailableException instead
            // of returning false.
            await Assert.ThrowsAsync<InternetUnavailableException>(() => this.facade.LogInAsync(ServerFixture.Mail, ServerFixture.Pass));
        }

        [Fact]
        public async Task LogInWithTheServerDownTakesTheStoredUserWithItsOwnPasswordOnly()
        {
            // After one online login the user is kept; offline, only its own password is accepted:
            // the wrong one still throws InternetUnavailableException, and the right one logs in.
            await this.facade.LogInAsync(ServerFixture.Mail, ServerFixture.Pass);
            this.server.StopServer();

            await Assert.ThrowsAsync<InternetUnavailableException>(() => this.facade.LogInAsync(ServerFixture.Mail, "wrong"));
            Assert.True(await this.facade.LogInAsync(ServerFixture.Mail, ServerFixture.Pass));
        }

        [Fact]
        public async Task RefreshKeepsHiddenTrackersHiddenAndAddsNoDuplicate()
        {
            await this.facade.LogInAsync(ServerFixture.Mail, ServerFixture.Pass);
            await this.facade.UpdateTrackersAsync();

            // The first update brings trackers 11 to 14, all shown on the map, sets both update
            // times and stores three positions for tracker 11, the last at latitude 60.1731.
            Assert.Equal(new[] { 11, 12, 13, 14 }, this.facade.GetTrackers().Select(t => t.Id).OrderBy(id => id));
            Assert.All(this.facade.GetTrackers(), t => Assert.True(t.ShowOnMap));
            Assert.NotNull(this.facade.GetTrackersOnDeviceUpdateTime());
            Assert.NotNull(this.facade.GetTrackerOnDevicePositionsUpdateTime(11));
            Assert.Equal(3, this.facade.GetPositionCount(11, DateTime.MinValue, DateTime.MaxValue));
            Assert.Equal(60.1731, this.facade.GetLastPosition(11).Lat);

            // Tracker 12 is hidden, then updated again after a 2.1 second pause: it stays hidden,
            // and the counts, 3 for tracker 11 and 2 for tracker 12, show that no position was
            // stored twice.
            this.facade.SetTrackerShowOnMap(12, false);
            await Task.Delay(2100);
            await this.facade.UpdateTrackersAsync();

            Assert.False(this.facade.GetTracker(12).ShowOnMap);
            Assert.Equal(3, this.facade.GetPositionCount(11, DateTime.MinValue, DateTime.MaxValue));
            Assert.Equal(2, this.facade.GetPositionCount(12, DateTime.MinValue, DateTime.MaxValue));
        }

        [Fact]
        public async Task PositionTimesStayUtcInAnotherTimeZone()
        {
            // TZ is set to Helsinki and the cached zone data is cleared so the new local zone
            // takes effect; the finally block restores both so the change does not reach other
            // tests.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Helsinki");
            TimeZoneInfo.ClearCachedData();
            try
            {
                await this.facade.LogInAsync(ServerFixture.Mail, ServerFixture.Pass);
                await this.facade.UpdateTrackersAsync();

                // The stored timestamp must still be 08:15 with Kind Utc, not shifted by
                // Helsinki's offset.
                Assert.Equal(new DateTime(2026, 12, 10, 8, 15, 0, DateTimeKind.Utc), this.facade.GetLastPosition(11).Timestamp);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public async Task ModeAndGeofenceReachTheServer()
        {
            await this.facade.LogInAsync(ServerFixture.Mail, ServerFixture.Pass);
            await this.facade.UpdateTrackersAsync();

            // Alarm becomes mode 5 on the server and Geofence mode 3, with the radius of 750 sent
            // along and the latitude kept by the Facade; tracker 21 is not among the user's
            // trackers, so the server answers 404 and the call gives false.
            Assert.True(await this.facade.SetTrackerModeAsync(11, TrackerMode.Alarm));
            Assert.Equal(TrackerMode.Alarm, this.facade.GetTracker(11).Mode);
            Assert.Equal(5, (int)this.server.Tracker(11)["mode"]);

            Assert.True(await this.facade.SetTrackerModeAsync(11, TrackerMode.Geofence, 60.2, 24.9, 750));
            var tracker = this.server.Tracker(11);
            Assert.Equal(3, (int)tracker["mode"]);
            Assert.Equal(750, (double)tracker["geofenceRadius"]);
            Assert.Equal(60.2, this.facade.GetTracker(11).GeofenceLatitude);

            Assert.False(await this.facade.SetTrackerModeAsync(21, TrackerMode.Live));
        }

        [Fact]
        public async Task PushTokenIsSavedAndNewNotificationsComeOnce()
        {
            await this.facade.LogInAsync(ServerFixture.Mail, ServerFixture.Pass);
            await this.facade.UpdateTrackersAsync();

            // The first save returns id 1 and writes it into the token; after a second save the
            // device keeps a single row, token-2, in valnetraDB.db3 under the fixture's folder.
            var token = new PushToken { UserId = 1, DeviceType = DeviceType.Android, Value = "token-1" };
            Assert.Equal(1, await this.facade.SavePushTokenAsync(token));
            Assert.Equal(1, token.Id);
            await this.facade.SavePushTokenAsync(new PushToken { UserId = 1, DeviceType = DeviceType.Android, Value = "token-2" });
            using (var db = new SQLiteConnection(Path.Combine(this.server.Folder, "valnetraDB.db3")))
                Assert.Equal("token-2", db.Table<PushToken>().Single().Value);

            // Two downloads give one new notification, for tracker 12 and of type OutsideGeofence,
            // because the server removes each notification it hands out.
            await this.facade.DownloadNewPushNotificationsAsync();
            await this.facade.DownloadNewPushNotificationsAsync();

            var notification = Assert.Single(this.facade.GetNewPushNotifications());
            Assert.Equal(12, notification.TrackerId);
            Assert.Equal(PushNotificationType.OutsideGeofence, notification.Type);
        }

        [Fact]
        public async Task LogOutForgetsUserAndTrackers()
        {
            await this.facade.LogInAsync(ServerFixture.Mail, ServerFixture.Pass);
            await this.facade.UpdateTrackersAsync();

            // Log-out forgets both the current user and the downloaded trackers.
            this.facade.LogOut();

            Assert.Null(this.facade.GetCurrentUser());
            Assert.Empty(this.facade.GetTrackers());
        }
    }
}
