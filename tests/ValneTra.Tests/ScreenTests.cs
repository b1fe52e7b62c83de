/*
 * Drives the app through its screens with text commands and checks the text of each screen dump
 * against data in the in-process web service. Each test seeds or edits the server's JSON data,
 * logs in, opens a screen from the side menu and asserts on what it shows. When a test changes
 * server data after a screen is open, it waits, sends the app home and resumes it, then checks
 * that the screen shows the new data. Expected times are built with the app's own DateTimeTool
 * patterns on local time.
 */
using System;
using System.Text.Json.Nodes;
using ValneTra.BusinessLayer;
using ValneTra.Tools;
using Xunit;

namespace ValneTra.Tests
{
    public class ScreenTests : PhoneFixture
    {
        private void AddPosition(int id, DateTime timestamp)
        {
            // Adds a position for tracker 11 at latitude 60.2, with the id appended after "25." as
            // the longitude, so id 111 gives 25.111; the timestamp uses round-trip ("o") format.
            this.Server.Data["positions"].AsArray().Add(JsonNode.Parse("{\"id\": " + id + ", \"trackerId\": 11, \"type\": 0, \"lat\": 60.2, \"lng\": 25." + id + ", \"timestamp\": \"" + timestamp.ToString("o") + "\"}"));
        }

        [Fact]
        public void LogShowsTheDaysPositionsAndDownloadsNewOnes()
        {
            var now = DateTime.UtcNow;
            this.AddPosition(110, now.AddDays(-1));
            this.AddPosition(111, now.AddSeconds(-5));
            this.LogIn();
            Facade.Instance.AppEdition = AppEdition.Normal;

            // The negative button closes the dialog left open after login; menu item 0 and then
            // rowLog open the log screen.
            var today = this.Do("dialog negative", "tap BtnMenu", "item 0", "tap rowLog", "screen");
            Assert.Contains("lblDay TextView \"" + DateTimeTool.GetShortDatePattern(now.ToLocalTime()) + "\"", today);
            Assert.Contains("lblCount TextView \"1 positions\"", today);
            Assert.Contains("0: " + DateTimeTool.GetShortTimePattern(now.AddSeconds(-5).ToLocalTime()) + " | 60.2, 25.111", today);

            var yesterday = this.Do("tap btnPreviousDay", "screen");
            Assert.Contains("0: " + DateTimeTool.GetShortTimePattern(now.AddDays(-1).ToLocalTime()) + " | 60.2, 25.11", yesterday);
            // The check above for "25.11" would also match position 111's "25.111", so this line
            // is what proves that yesterday's list holds only position 110.
            Assert.DoesNotContain("25.111", yesterday);

            var later = DateTime.UtcNow;
            this.AddPosition(112, later);
            // Returning to today and then resuming after the wait makes the screen pick up
            // position 112, so the count goes from 1 to 2 and the newest position is row 0.
            var resumed = this.Do("tap btnNextDay", "wait 2.1", "home", "resume", "screen");
            // The screen dump is passed as the failure message so that a failing run shows what
            // was on screen.
            Assert.True(resumed.Contains("lblCount TextView \"2 positions\""), resumed);
            Assert.Contains("0: " + DateTimeTool.GetShortTimePattern(later.ToLocalTime()) + " | 60.2, 25.112", resumed);
        }

        [Fact]
        public void StatusShowsTheTrackerAndRefreshesIt()
        {
            this.LogIn();

            var status = this.Do("dialog negative", "tap BtnMenu", "item 1", "tap rowStatus", "screen");
            Assert.Contains("tvwSerialNumber TextView \"VT-0012\"", status);
            Assert.Contains("tvwBatteryLevel TextView \"50%\"", status);
            Assert.Contains("tvwLastConnected TextView \"" + DateTimeTool.GetGeneralDateTimePattern(new DateTime(2026, 12, 9, 19, 40, 0, DateTimeKind.Utc).ToLocalTime()) + "\"", status);
            Assert.Contains("tvwMode TextView \"Geofence\"", status);
            Assert.Contains("tvwSubscriptionEnd TextView \"Unknown\"", status);
            Assert.Contains("tvwWarrantyEnd TextView \"Unknown\"", status);

            // The battery level shown comes from the tracker's trackCount on the server, so
            // editing it must change the displayed value once the app resumes.
            this.Server.Tracker(12)["trackCount"] = 10500;
            Assert.Contains("tvwBatteryLevel TextView \"25%\"", this.Do("wait 2.1", "home", "resume", "screen"));
        }

        [Fact]
        public void NotificationsAreListedShownOnTheMapAndDeleted()
        {
            Facade.Instance.AppEdition = AppEdition.Normal;
            this.LogIn();
            this.Server.Data["pushNotifications"].AsArray().Add(JsonNode.Parse("{\"id\": 302, \"trackerId\": 11, \"type\": 2, \"created\": \"2026-12-10T08:16:00Z\"}"));
            this.Do("token-refresh");

            // The count of 2 is position 302 plus a notification already present in the server
            // data; the list below shows both.
            Assert.Contains("dialog: New notifications | You have 2 new notifications.", this.Do("push 302 2"));
            var list = this.Do("dialog positive", "screen");
            Assert.Contains("0: Car | A tracker reported a position in alarm mode. | ", list);
            // The suffix in parentheses is the row's background; it changes from hover to normal
            // after this row's map has been opened.
            Assert.Contains("1: Boat | A tracker has left its geofence. | " + DateTimeTool.GetGeneralDateTimePattern(new DateTime(2026, 12, 9, 19, 41, 0, DateTimeKind.Utc).ToLocalTime()) + " (side_nav_bar_hover)", list);

            var map = this.Do("item 1", "screen");
            Assert.Contains("activity: MapActivity", map);
            Assert.Contains("camera 60.1598,24.9612 zoom 10", map);

            var again = this.Do("tap BtnDisplay", "tap txtToolbarNotifications", "screen");
            Assert.Contains("1: Boat | A tracker has left its geofence. | " + DateTimeTool.GetGeneralDateTimePattern(new DateTime(2026, 12, 9, 19, 41, 0, DateTimeKind.Utc).ToLocalTime()) + " (side_nav_bar_normal)", again);
            // Delete all must clear both the list on screen and the notifications that Facade
            // holds.
            Assert.DoesNotContain("Car |", this.Do("tap btnDeleteAll", "screen"));
            Assert.Empty(Facade.Instance.GetPushNotifications());
        }
    }
}
