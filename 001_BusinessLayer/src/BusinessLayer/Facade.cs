/*
 * Single shared entry point through which the app reads tracker, position, user and
 * push-notification data from the local SQLite repository and refreshes that data from the server.
 * SetSqliteConnection must run before any repository-backed call. Server calls use the
 * ServerAccess built by SetServer, which LogInAsync and UpdateUserAsync rebuild from the user's
 * credentials. Each update method reads an on-device timestamp, skips the work if that time is
 * less than two seconds old, fetches from the server, then saves the results and stamps a new
 * time. Each update path has its own semaphore, so refreshes of the same kind run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValneTra.DataAccessLayer;
using ValneTra.ServiceAccessLayer;
using SQLite;

namespace ValneTra.BusinessLayer
{
  public class Facade
  {
    /// <summary>
    /// Throttle window in seconds used by GetShouldUpdate.
    /// </summary>
    private const int MinUpdateInterval = 2;
    private static Facade instance;

    private Repository repository;
    private ServerAccess serverAccess;

    private User currentUser;

    /// <summary>
    /// Three separate semaphores let UpdateTrackerAsync and UpdateTrackersAsync await
    /// UpdatePositionsAsync while holding their own lock; SemaphoreSlim is not reentrant, so a
    /// shared one would block itself.
    /// </summary>
    private readonly SemaphoreSlim updateTrackerMutex;
    private readonly SemaphoreSlim updateTrackersMutex;
    private readonly SemaphoreSlim updatePositionsMutex;

    public event EventHandler TrackersUpdated;

    private Facade()
    {
      updateTrackerMutex = new SemaphoreSlim(1);
      updateTrackersMutex = new SemaphoreSlim(1);
      updatePositionsMutex = new SemaphoreSlim(1);
    }

    public static Facade Instance
    {
      get
      {
        if (instance == null)
          instance = new Facade();
        return instance;
      }
    }

    public AppEdition AppEdition { get; set; }

    public bool ShowOnMapChanged { get; set; }

    public void SetServer(string user, string pass)
    {
      this.serverAccess = new ServerAccess(Server.Live, user, pass);
    }

    public void SetSqliteConnection(SQLiteConnection conn)
    {
      this.repository = new Repository(conn, string.Empty);
    }

    /// <summary>
    /// Lazily caches the stored user; stays null until the repository holds one or a login
    /// succeeds.
    /// </summary>
    public User GetCurrentUser()
    {
      if (this.currentUser == null)
        this.currentUser = this.repository.GetUser();
      return this.currentUser;
    }

    public Tracker GetTracker(int id)
    {
      return this.repository.GetTracker(id);
    }

    public IList<Tracker> GetTrackers()
    {
      return this.repository.GetTrackers();
    }

    public void SetTrackerShowOnMap(int trackerId, bool showOnMap)
    {
      this.repository.SetTrackerShowOnMap(trackerId, showOnMap);
      this.ShowOnMapChanged = true;
    }

    public async Task<bool> SetTrackerModeAsync(int trackerId, TrackerMode mode)
    {
      // Passes zero for latitude, longitude and radius when no geofence is given.
      return await this.SetTrackerModeAsync(trackerId, mode, default(double), default(double), default(double));
    }

    public async Task<bool> SetTrackerModeAsync(int trackerId, TrackerMode mode, double geofenceLatitude, double geofenceLongitude, double geofenceRadius)
    {
      // The local mode is written only after the server accepts it, so the repository never shows
      // an unconfirmed mode.
      var result = await this.serverAccess.SetTrackerModeAsync(trackerId, mode, geofenceLatitude, geofenceLongitude, geofenceRadius);
      if (result)
        this.repository.SetTrackerMode(trackerId, mode, geofenceLatitude, geofenceLongitude, geofenceRadius);
      return result;
    }

    public DateTime? GetTrackerOnDeviceUpdateTime(int trackerId)
    {
      var tracker = this.repository.GetTracker(trackerId);
      return tracker.OnDeviceUpdateTime;
    }

    /// <summary>
    /// Sorts newest first, so index 0 holds the latest OnDeviceUpdateTime; null is returned when
    /// the cast yields null or the list is empty.
    /// </summary>
    public DateTime? GetTrackersOnDeviceUpdateTime()
    {
      var trackers = this.repository.GetTrackers() as List<Tracker>;
      if (trackers != null && trackers.Count > 0)
      {
        trackers.Sort(delegate(Tracker a, Tracker b)
        {
          return b.OnDeviceUpdateTime.Value.CompareTo(a.OnDeviceUpdateTime.Value);
        });
        return trackers[0].OnDeviceUpdateTime;
      }
      return null;
    }

    public DateTime? GetTrackerOnDevicePositionsUpdateTime(int trackerId)
    {
      var tracker = this.repository.GetTracker(trackerId);
      return tracker.OnDevicePositionsUpdateTime;
    }

    public IList<Position> GetPositions(int trackerId, DateTime startDate, DateTime endDate)
    {
      return this.repository.GetPositions(trackerId, startDate, endDate);
    }

    public Position GetLastPosition(int trackerId)
    {
      return this.repository.GetLastPosition(trackerId);
    }

    public int GetPositionCount(int trackerId, DateTime startDate, DateTime endDate)
    {
      return this.repository.GetPositionCount(trackerId, startDate, endDate);
    }

    public IList<PushNotification> GetPushNotifications()
    {
      return this.repository.GetPushNotifications();
    }

    public int GetPushNotificationCount()
    {
      return this.repository.GetPushNotificationCount();
    }

    public IList<PushNotification> GetNewPushNotifications()
    {
      return this.repository.GetNewPushNotifications();
    }

    public int GetNewPushNotificationCount()
    {
      return this.repository.GetNewPushNotificationCount();
    }

    public int SavePushNotification(PushNotification pushNotification)
    {
      return this.repository.SavePushNotification(pushNotification);
    }

    public int DeletePushNotification(int pushNotificationId)
    {
      return this.repository.DeletePushNotification(pushNotificationId);
    }

    public int DeletePushNotifications()
    {
      return this.repository.DeletePushNotifications();
    }

    /// <summary>
    /// Returns true on success and false when the server rejects the credentials.
    /// </summary>
    public async Task<bool> LogInAsync(string mail, string pass)
    {
      User user = null;
      InternetUnavailableException internetUnavailableException = null;

      try
      {
        this.SetServer(mail, pass);
        user = await this.serverAccess.GetUserAsync(mail, pass);

        if (user != null)
          this.repository.SaveUser(user);
      }
      catch (InternetUnavailableException e)
      {
        internetUnavailableException = e;
      }


      // Offline fallback: when the server could not be reached, a stored user whose mail and
      // password both match is accepted.
      if (user == null && internetUnavailableException != null)
      {
        var storedUser = this.repository.GetUser();
        if (storedUser != null && storedUser.Mail == mail && storedUser.Pass == pass)
          user = storedUser;
      }

      // When offline and no stored user matches, the connectivity exception is rethrown rather
      // than returning false, so callers can tell "no network" from "wrong credentials".
      if (user == null)
      {
        if (internetUnavailableException != null)
          throw internetUnavailableException;

        return false;
      }

      this.currentUser = user;
      return true;
    }

    public void LogOut()
    {
      // Clears the local repository as well as the cached user.
      this.repository.Reset();
      this.currentUser = null;
    }

    public async Task UpdateUserAsync()
    {
      var user = this.GetCurrentUser();
      if (user == null)
        return;
      this.SetServer(user.Mail, user.Pass);
      // A null reply removes the stored user and also clears currentUser, which makes later update
      // calls return early.
      user = await this.serverAccess.GetUserAsync(user.Mail, user.Pass);

      if (user != null)
        this.repository.SaveUser(user);
      else
        this.repository.DeleteUser();

      this.currentUser = user;
    }

    public async Task UpdateTrackerAsync(int trackerId, bool updatePositions)
    {
      if (this.currentUser == null)
        return;

      await this.updateTrackerMutex.WaitAsync().ConfigureAwait(false);
      try
      {
        var lastUpdate = this.GetTrackerOnDeviceUpdateTime(trackerId);
        // True here means the tracker was refreshed within the last two seconds, so the method
        // returns without calling the server.
        if (this.GetShouldUpdate(lastUpdate))
          return;

        Tracker tracker = await this.serverAccess.GetTrackerAsync(trackerId);
        if (tracker == null)
          return;

        // The tracker is saved before the positions are fetched, so UpdatePositionsAsync reads the
        // stored OnDevicePositionsUpdateTime that SaveTracker kept.
        this.SaveTracker(tracker);

        if (updatePositions)
          await this.UpdatePositionsAsync(trackerId);
      }
      finally
      {
        this.updateTrackerMutex.Release();
      }
    }

    public async Task UpdateTrackersAsync()
    {
      if (this.currentUser == null)
        return;
      // The user id is read before awaiting the semaphore.
      var userId = this.currentUser.Id;

      await this.updateTrackersMutex.WaitAsync().ConfigureAwait(false);
      try
      {
        var lastUpdate = this.GetTrackersOnDeviceUpdateTime();
        if (this.GetShouldUpdate(lastUpdate))
          return;

        var trackers = await this.serverAccess.GetTrackersAsync(userId);
        if (trackers == null)
          return;

        foreach (Tracker tracker in trackers)
          this.SaveTracker(tracker);

        // Raised after the trackers are saved but before their positions are fetched, so listeners
        // can show tracker data without waiting for positions.
        this.RaiseTrackersUpdated();

        foreach (Tracker tracker in trackers)
          await this.UpdatePositionsAsync(tracker.Id);
      }
      finally
      {
        this.updateTrackersMutex.Release();
      }
    }

    public async Task UpdatePositionsAsync(int trackerId)
    {
      if (this.currentUser == null)
        return;

      await this.updatePositionsMutex.WaitAsync().ConfigureAwait(false);
      try
      {
        var lastUpdate = this.GetTrackerOnDevicePositionsUpdateTime(trackerId);
        if (this.GetShouldUpdate(lastUpdate))
          return;

        // Asks for positions since the last positions update, or from DateTime.MinValue when none
        // was recorded.
        IList<Position> positions = await this.serverAccess.GetPositionsAsync(trackerId, lastUpdate ?? DateTime.MinValue);
        if (positions == null)
          return;

        foreach (Position position in positions)
          this.repository.SavePosition(position);
        // The timestamp is written only after every position is saved.
        this.repository.SetTrackerPositionsUpdate(trackerId, DateTime.Now);
      }
      finally
      {
        this.updatePositionsMutex.Release();
      }
    }

    /// <summary>
    /// Copies ShowOnMap and OnDevicePositionsUpdateTime from the stored row so that a server
    /// refresh does not overwrite them, then stamps OnDeviceUpdateTime, the value the throttle
    /// checks.
    /// </summary>
    private void SaveTracker(Tracker tracker)
    {
      var storedTracker = this.repository.GetTracker(tracker.Id);
      if (storedTracker != null)
      {
        tracker.ShowOnMap = storedTracker.ShowOnMap;
        tracker.OnDevicePositionsUpdateTime = storedTracker.OnDevicePositionsUpdateTime;
      }
      tracker.OnDeviceUpdateTime = DateTime.Now;
      this.repository.SaveTracker(tracker);
    }

    /// <summary>
    /// Example: last update 10:00:00 and now 10:00:01 gives a threshold of 09:59:59, so the result
    /// is true and callers skip; at 10:00:03 the threshold is 10:00:01, the result is false and the
    /// update runs. A null time gives false.
    /// </summary>
    private bool GetShouldUpdate(DateTime? lastUpdate)
    {
      return lastUpdate.HasValue && lastUpdate.Value.CompareTo(DateTime.Now.AddSeconds(-MinUpdateInterval)) > 0;
    }

    public async Task<int> SavePushTokenAsync(PushToken pushToken)
    {
      var id = await this.serverAccess.InsertPushTokenAsync(pushToken);
      // A negative id from the server means the token was not stored, so it is not saved locally.
      if (id < 0)
        return -1;
      pushToken.Id = id;
      return this.repository.SavePushToken(pushToken);
    }

    public async Task DownloadNewPushNotificationsAsync()
    {
      if (this.currentUser == null)
        return;
      
      // Notifications can be fetched only after SavePushTokenAsync has stored a token.
      var pushToken = this.repository.GetPushToken();
      if (pushToken == null)
        return;
      
      var pushNotifications = await this.serverAccess.GetPushNotificationsAsync(pushToken.Id);
      if (pushNotifications == null)
        return;
      this.repository.InsertPushNotifications(pushNotifications);
    }

    protected virtual void RaiseTrackersUpdated()
    {
      if (this.TrackersUpdated != null)
        this.TrackersUpdated(this, EventArgs.Empty);
    }
  }
}
