/*
 * Gives one entry point to local storage, grouping per-entity operations over a Database built
 * from the given connection. User and push token are kept as single records by deleting before
 * saving. Notifications, trackers and positions are read through Database.GetItems, which loads
 * the whole table, and are then filtered, ordered or counted in memory with LINQ. Methods that
 * change a tracker load it first and return 0 without writing when no row has the id. Otherwise
 * they return the row count from SaveItem.
 */
namespace ValneTra.DataAccessLayer
{
    using BusinessLayer;
    using System.Collections.Generic;
    using System.Linq;
    using SQLite;
    using ValneTra.DataLayer;

    public class Repository
    {
        Database db;
        protected static string dbLocation;

        #region Constructor

        public Repository(SQLiteConnection conn, string dbLocation)
        {
            // Building the Database also creates any missing tables, so the repository is ready
            // for queries once constructed.
            db = new Database(conn, dbLocation);
        }

        #endregion

        #region User

        public User GetUser()
        {
            // Returns null when no user is stored.
            return db.GetItems<User>().FirstOrDefault();
        }

        public int SaveUser(User user)
        {
            // The current user is cleared first, so the saved record replaces it rather than being
            // added as another user row.
            DeleteUser();
            return db.SaveItem(user);
        }

        public int DeleteUser()
        {
            User user = GetUser();
            // With nothing stored, nothing is deleted and 0 rows are reported.
            if (user == null)
                return 0;
            return db.DeleteItem<User>(user.Id);
        }

        #endregion

        #region PushToken

        public PushToken GetPushToken()
        {
            return db.GetItems<PushToken>().FirstOrDefault();
        }

        public int SavePushToken(PushToken pushToken)
        {
            // All existing tokens are dropped before saving, leaving a single token row for
            // GetPushToken to return.
            db.DeleteItems<PushToken>();
            return db.SaveItem(pushToken);
        }

        #endregion

        #region PushNotifications

        public IList<PushNotification> GetPushNotifications()
        {
            // Sorted newest first by Created. GetNewPushNotifications applies the same order to
            // entries whose New flag is set.
            return db.GetItems<PushNotification>()
                .OrderByDescending(p => p.Created)
                .ToList();
        }

        public int GetPushNotificationCount()
        {
            return db.GetItems<PushNotification>().Count();
        }

        public IList<PushNotification> GetNewPushNotifications()
        {
            return db.GetItems<PushNotification>()
                .Where(p => p.New == true)
                .OrderByDescending(p => p.Created)
                .ToList();
        }

        public int GetNewPushNotificationCount()
        {
            return db.GetItems<PushNotification>().Count(p => p.New == true);
        }

        public int SavePushNotification(PushNotification pushNotification)
        {
            return db.SaveItem(pushNotification);
        }

        /// <summary>
        /// Bulk insert through InsertAll, without the per-item existence check that
        /// SavePushNotification goes through.
        /// </summary>
        public int InsertPushNotifications(IList<PushNotification> pushNotification)
        {
            return db.InsertItems(pushNotification);
        }
        
        public int DeletePushNotification(int pushNotificationId)
        {
            return db.DeleteItem<PushNotification>(pushNotificationId);
        }

        public int DeletePushNotifications()
        {
            return db.DeleteItems<PushNotification>();
        }

        #endregion

        #region Tracker

        public Tracker GetTracker(int id)
        {
            return db.GetItem<Tracker>(id);
        }

        public IList<Tracker> GetTrackers()
        {
            return db.GetItems<Tracker>().ToList();
        }

        public int SaveTracker(Tracker tracker)
        {
            return db.SaveItem(tracker);
        }

        public bool GetTrackerShowOnMap(int trackerId)
        {
            return db.GetTrackerShowOnMap(trackerId);
        }

        public int SetTrackerShowOnMap(int trackerId, bool showOnMap)
        {
            var tracker = db.GetItem<Tracker>(trackerId);
            if (tracker == null)
                return 0;

            tracker.ShowOnMap = showOnMap;
            return db.SaveItem(tracker);
        }

        public int SetTrackerMode(int trackerId, TrackerMode mode, double geofenceLatitude, double geofenceLongitude, double geofenceRadius)
        {
            var tracker = db.GetItem<Tracker>(trackerId);
            if (tracker == null)
                return 0;

            // Mode and the geofence center and radius are written together in one save.
            tracker.Mode = mode;
            tracker.GeofenceLatitude = geofenceLatitude;
            tracker.GeofenceLongitude = geofenceLongitude;
            tracker.GeofenceRadius = geofenceRadius;
            return db.SaveItem(tracker);
        }

        public int SetTrackerPositionsUpdate(int trackerId, System.DateTime positionsUpdate)
        {
            var tracker = db.GetItem<Tracker>(trackerId);
            if (tracker == null)
                return 0;

            // Stored as given, because this property's setter does not normalize the time kind.
            tracker.OnDevicePositionsUpdateTime = positionsUpdate;
            return db.SaveItem(tracker);
        }

        public int DeleteTracker(int trackerId)
        {
            return db.DeleteItem<Tracker>(trackerId);
        }
        #endregion

        #region Position

        public IList<Position> GetPositions(int trackerId, System.DateTime startDate, System.DateTime endDate)
        {
            // Both bounds are inclusive and results come newest first, so with a start of 08:00
            // and an end of 09:00, points at exactly 08:00 or 09:00 are included. DateTime
            // comparison uses ticks and ignores Kind, so the bounds must be on the same clock as
            // the stored UTC-labeled timestamps.
            return db.GetItems<Position>()
                .Where(p => p.TrackerId == trackerId && p.Timestamp >= startDate && p.Timestamp <= endDate)
                .OrderByDescending(p => p.Timestamp)
                .ToList();
        }

        public int GetPositionCount(int trackerId, System.DateTime startDate, System.DateTime endDate)
        {
            return db.GetItems<Position>()
                .Where(p => p.TrackerId == trackerId && p.Timestamp >= startDate && p.Timestamp <= endDate)
                .Count();
        }

        public Position GetLastPosition(int trackerId)
        {
            // Returns null when the tracker has no positions, and otherwise the one with the
            // latest Timestamp.
            return db.GetItems<Position>()
                .Where(p => p.TrackerId == trackerId)
                .OrderByDescending(p => p.Timestamp)
                .FirstOrDefault();
        }

        public int SavePosition(Position position)
        {
            return db.SaveItem(position);
        }

        public int InsertPositions(IList<Position> positions)
        {
            // One InsertAll call adds all positions and returns the number of rows inserted.
            return db.InsertItems(positions);
        } 
        #endregion

        public void Reset()
        {
            // Empties every entity table while keeping the tables themselves.
            db.Reset();
        }
    }
}
