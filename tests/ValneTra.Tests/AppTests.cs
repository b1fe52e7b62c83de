/*
 * Drives the whole app through text commands: each test gets a phone from PhoneFixture, sends
 * commands such as "tap btnLogin" or "screen" through Do, and searches the printed output for
 * views, markers, dialogs and intents. Assertions also read the server's in-memory JSON through
 * Server and the shared Facade.Instance, so a test can check that a tap reached the server or
 * changed the business layer. Most tests log in first and then dismiss the lite edition's buy
 * alert with "dialog negative" before going on.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using ValneTra.BusinessLayer;
using Xunit;

namespace ValneTra.Tests
{
    public class AppTests : PhoneFixture
    {
        /// <summary>The screens listening to the Facade's tracker updates.</summary>
        private static int TrackersUpdatedHandlers
        {
            // Reads the private backing field of the Facade's TrackersUpdated event by reflection
            // and counts its invocation list; with no subscriber that field holds null and the
            // call throws.
            get { return ((Delegate)typeof(Facade).GetField("TrackersUpdated", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Facade.Instance)).GetInvocationList().Length; }
        }

        [Fact]
        public void StartsOnLoginAndOnTheMapOnceLoggedIn()
        {
            // Start is called again after logging in, and the new phone must open on MapActivity,
            // so the login is kept across the restart.
            Assert.Equal("LoginActivity", this.Phone.Activity);
            Assert.Contains("btnLogin Button \"Log in\"", this.Do("screen"));

            this.LogIn();
            this.Phone = this.Start();

            Assert.Equal("MapActivity", this.Phone.Activity);
        }

        [Fact]
        public void LogInShowsTheMapAndTheBuyAlertOfTheLiteEdition()
        {
            var output = this.LogIn();

            Assert.Contains("screen: MapActivity", output);
            // The alert is the lite edition's offer to buy; its positive button, tapped at the
            // end, opens the market page of the prof edition.
            Assert.Contains("dialog: Get ValneTra", output);
            var screen = this.Do("screen");
            Assert.Contains("LblUpdate TextView \"Last update ", screen);
            Assert.Contains("marker 0: Car at 60.1731,24.9498", screen);
            Assert.Contains("marker 1: Boat at 60.1598,24.9612", screen);
            // Only two of the four trackers get markers; in ChoosingTheTrackersTheMapShows the
            // display menu reports its third entry as having no subscription and its fourth as
            // having no positions.
            Assert.DoesNotContain("marker 2", screen);
            Assert.Contains("intent 1: android.intent.action.VIEW market://details?id=com.valnetra.app.prof", this.Do("dialog positive"));
        }

        [Fact]
        public void WrongPasswordAndNoInternetAreTold()
        {
            // A wrong password is told with a dialog, and the phone stays on the login screen;
            // "dialog positive" dismisses that dialog before the right password is typed.
            Assert.Contains("dialog: Login failed", this.Do("type txtUser " + ServerFixture.Mail, "type txtPass wrong", "tap btnLogin"));

            // With the server stopped, even the right password ends in the No internet dialog.
            this.Server.StopServer();
            Assert.Contains("dialog: No internet", this.Do("dialog positive", "type txtPass " + ServerFixture.Pass, "tap btnLogin"));
            Assert.Equal("LoginActivity", this.Phone.Activity);
        }

        [Fact]
        public void RefreshAndMapType()
        {
            this.LogIn();
            // A position newer than any downloaded one is added for tracker 11, the Car, straight
            // into the server's data, stamped with the current UTC time in round-trip format.
            this.Server.Data["positions"].AsArray().Add(JsonNode.Parse("{\"id\": 107, \"trackerId\": 11, \"type\": 0, \"lat\": 60.18, \"lng\": 24.96, \"timestamp\": \"" + System.DateTime.UtcNow.ToString("o") + "\"}"));

            // The buy alert is dismissed first, and the refresh waits 2.1 seconds, the same pause
            // FacadeTests makes between two updates; entry 1 of the map type spinner shows as
            // hybrid, entry 0 as normal.
            var screen = this.Do("dialog negative", "wait 2.1", "tap BtnUpdate", "select SpnMapType 1", "screen");

            Assert.Contains("marker 0: Car at 60.18,24.96", screen);
            Assert.Contains("map: hybrid", screen);
            Assert.Contains("map: normal", this.Do("select SpnMapType 0", "screen"));
        }

        [Fact]
        public void MarkerInfoWindowGivesTheRoute()
        {
            this.LogIn();

            // Tapping marker 0 opens the Car's info window; tapping that window sends a route
            // intent to Google Maps with the Car's position written to six decimals, 60.1731 as
            // 60.173100, and closes the window.
            Assert.Contains("info window: Car | Time: ", this.Do("dialog negative", "marker 0"));
            var output = this.Do("info-window");
            Assert.Contains("intent 1: android.intent.action.VIEW http://maps.google.com/maps?daddr=60.173100,24.949800&mode=driving (com.google.android.apps.maps/com.google.android.maps.MapsActivity)", output);
            Assert.DoesNotContain("info window", output);
        }

        [Fact]
        public void ChoosingTheTrackersTheMapShows()
        {
            this.LogIn();
            // The display menu is opened after a refresh; items 2 and 3 each answer with a dialog
            // that is dismissed with "dialog positive", while item 1 hides Boat, tracker 12.
            this.Do("dialog negative", "wait 2.1", "tap BtnUpdate", "tap BtnDisplay");

            Assert.Contains("dialog: No subscription", this.Do("item 2"));
            Assert.Contains("dialog: No positions", this.Do("dialog positive", "item 3"));
            var menu = this.Do("dialog positive", "item 1", "screen");
            Assert.Contains("1: Boat (side_nav_bar_normal)", menu);
            // While the menu is open, Boat's marker is still drawn; only after the menu closes is
            // it gone, and the Facade keeps ShowOnMap false for tracker 12.
            Assert.Contains("marker 1: Boat", menu);

            var map = this.Do("menu close", "screen");
            Assert.DoesNotContain("Boat", map);
            Assert.False(Facade.Instance.GetTracker(12).ShowOnMap);
        }

        [Fact]
        public void TrackerListTrackerScreenAndLogOut()
        {
            this.LogIn();

            var list = this.Do("dialog negative", "tap BtnMenu", "screen");
            // Handlers are counted on the tracker list; after logging out and in again the count
            // must be the same, so subscriptions do not pile up across a log-out.
            var handlers = TrackersUpdatedHandlers;
            Assert.Contains("tvwMail TextView \"anna@example.com\"", list);
            // The list shows the four trackers in order; carriage returns are removed so the
            // expected newlines match on any platform.
            Assert.Contains("android:list ListView\n    0: Car\n    1: Boat\n    2: Bike\n    3: Dog", list.Replace("\r", ""));

            var tracker = this.Do("item 1", "screen");
            Assert.Contains("tvwToolbarTitle TextView \"Boat\"", tracker);
            Assert.DoesNotContain("rowLog", tracker);

            // Back returns to the map, whose menu offers log-out; that leads to the login screen
            // and clears the Facade's current user.
            Assert.Contains("screen: LoginActivity", this.Do("back", "tap BtnMenu", "tap tvwBtnLogOut"));
            Assert.Null(Facade.Instance.GetCurrentUser());

            this.LogIn();
            Assert.Equal(handlers, TrackersUpdatedHandlers);
        }

        [Fact]
        public void ModeScreenSetsTheModeOnTheServer()
        {
            this.LogIn();
            // Item 0 opens the Car's screen and rowMode opens its mode screen, where the Car
            // starts with the live switch on.
            this.Do("dialog negative", "tap BtnMenu", "item 0", "tap rowMode");
            Assert.Contains("swLive ExtendedSwitch [on]", this.Do("screen"));

            // The server's copy of tracker 11 is read right after each Do returns, so each tap
            // must have reached the server by then; mode 5 is TrackerMode.Alarm, as FacadeTests
            // shows.
            this.Do("tap swAlarm");
            Assert.Equal(5, (int)this.Server.Tracker(11)["mode"]);
            this.Do("tap rowAlarm");
            Assert.Equal(1, (int)this.Server.Tracker(11)["mode"]);
            this.Do("tap swLive");
            Assert.Equal(2, (int)this.Server.Tracker(11)["mode"]);
            Assert.Contains("lblInfo TextView \"The tracker is up to date.\"", this.Do("screen"));
        }

        [Fact]
        public void GeofenceSwitchOfTheModeScreenIsRefused()
        {
            this.LogIn();
            Facade.Instance.AppEdition = AppEdition.Normal;

            var output = this.Do("dialog negative", "tap BtnMenu", "item 0", "tap rowMode", "tap swGeofence");

            // The Car's geofence switch is refused with a notice: the switch falls back to off and
            // the server keeps mode 2, the mode the live switch sets.
            Assert.Contains("dialog: Notice | This functionality is not available in this version.", output);
            Assert.Contains("swGeofence ExtendedSwitch [off]", this.Do("dialog positive", "screen"));
            Assert.Equal(2, (int)this.Server.Tracker(11)["mode"]);
        }

        [Fact]
        public void InfoScreenOpensFromTheMap()
        {
            this.LogIn();

            var screen = this.Do("dialog negative", "tap BtnInfo", "screen");

            Assert.Contains("navigationBar_leftButton Button \"Status\"", screen);
            Assert.Contains("textView_infoText TextView \"The map shows", screen);
            Assert.Contains("screen: MapActivity", this.Do("tap navigationBar_leftButton"));
        }

        [Fact]
        public void GeofenceIsPlacedAndResizedOnTheMap()
        {
            this.LogIn();
            Facade.Instance.AppEdition = AppEdition.Normal;
            // Boat's geofence selector turns the geofence on and shows its circle, selected, at
            // 60.1699,24.9384 with a 1000 m radius.
            var screen = this.Do("dialog negative", "tap BtnMenu", "item 1", "tap rowMode", "tap rowGeofenceSelector", "screen");
            Assert.Contains("swGeofence ExtendedSwitch [on]", screen);
            Assert.Contains("circle: 60.1699,24.9384 radius 1000 m (selected)", screen);

            // Pinches scale the radius and keep it within 300 to 10000 m: 1000 × 2.5 gives 2500;
            // 2500 × 100 would give 250000 and is cut to 10000; 10000 × 0.001 would give 10 and is
            // raised to 300.
            this.Do("pinch 2.5");
            Assert.Equal(2500, (double)this.Server.Tracker(12)["geofenceRadius"], 3);
            this.Do("pinch 100");
            Assert.Equal(10000, (double)this.Server.Tracker(12)["geofenceRadius"], 3);
            this.Do("pinch 0.001");
            Assert.Equal(300, (double)this.Server.Tracker(12)["geofenceRadius"], 3);

            // Tapping the map at 61,25 moves the geofence there; latitude 61 reaches the server,
            // and the circle keeps the 300 m radius.
            this.Do("map-tap 61 25", "map-tap 61 25");
            Assert.Equal(61, (double)this.Server.Tracker(12)["geofenceLatitude"]);
            Assert.Contains("circle: 61,25 radius 300 m (selected)", this.Do("screen"));

            // Turning the geofence switch off sets tracker 12 to mode 1 on the server.
            this.Do("tap swGeofence");
            Assert.Equal(1, (int)this.Server.Tracker(12)["mode"]);
        }

        [Fact]
        public void PushTokenIsSavedAfterLogInAndAfterTokenRefresh()
        {
            Facade.Instance.AppEdition = AppEdition.Normal;
            // A token refresh before any login sends no token to the server.
            this.Do("token-refresh");
            Assert.Empty(this.PushTokens);

            this.LogIn();
            // The token reaches the server only some time after LogIn returns, so WaitFor polls
            // the list; a second refresh adds another token with a different value, owned by user
            // 1.
            WaitFor(() => this.PushTokens.Count == 1);

            this.Do("token-refresh");
            WaitFor(() => this.PushTokens.Count == 2);
            Assert.NotEqual((string)this.PushTokens[0]["value"], (string)this.PushTokens[1]["value"]);
            Assert.Equal(1, (int)this.PushTokens[1]["userId"]);
        }

        [Fact]
        public void PushMessageNotifiesAndShowsTheTrackerOnTheMap()
        {
            this.LogIn();
            Facade.Instance.AppEdition = AppEdition.Normal;
            this.Do("dialog negative", "token-refresh");

            // The push numbered 301 shows a notification and a dialog naming Boat; confirming the
            // dialog centres the camera on Boat's position at zoom 10, removes the notification
            // and marks the Facade's only push notification as no longer new.
            var output = this.Do("push 301 1");
            Assert.Contains("notification 301: ValneTra - A tracker has left its geofence.", output);
            Assert.Contains("dialog: Outside the geofence | Boat has left its geofence.", output);

            var screen = this.Do("dialog positive", "screen");
            Assert.Contains("camera 60.1598,24.9612 zoom 10", screen);
            Assert.DoesNotContain("notification 301", screen);
            Assert.False(Facade.Instance.GetPushNotifications().Single().New);
        }

        [Fact]
        public void BackToTheAppAfterTheServerDroppedTheUserAsksToLogIn()
        {
            this.LogIn();
            // The user leaves with the home button and is removed from the server meanwhile; on
            // resume the server answers 401 to the stored credentials, and the app returns to the
            // login screen.
            this.Do("dialog negative", "home");
            this.Server.Data["users"].AsArray().RemoveAt(0);

            Assert.Contains("screen: LoginActivity", this.Do("resume"));
        }
    }
}
