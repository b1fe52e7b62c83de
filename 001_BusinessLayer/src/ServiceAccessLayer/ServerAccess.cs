using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ValneTra.BusinessLayer;
using RestSharp.Portable;
using RestSharp.Portable.Authenticators;

namespace ValneTra.ServiceAccessLayer
{
    /// <summary>
    /// ServerAccess class contains asynchronous methods which makes calls to the server REST web service.
    /// </summary>
    public class ServerAccess
    {
        /// <summary>
        /// RestSharp.Portable.RestClient object instantiates to operate HTTP messages sent from/to the server.
        /// </summary>
        private RestClient client;

        /// <summary>
        /// Constructor of ServerAccess class that initializes RestSharp.Portable.RestClient object.
        /// </summary>
        /// <param name="server">
        /// Target server to where all HTTP requests are sent.
        /// </param>
        /// <param name="ApiUsername">
        /// Username of the application account used to perform API calls.
        /// </param>
        /// <param name="ApiPassword">
        /// Password of the application account used to perform API calls.
        /// </param>
        public ServerAccess(Server server, string ApiUsername, string ApiPassword)
        {
            // server.Description is the base URL for every request.
            client = new RestClient(server.Description);

            // Basic authentication with the API account is attached to every request.
            client.Authenticator = new HttpBasicAuthenticator(ApiUsername, ApiPassword); 
        }

        /// <summary>
        /// Gets user account details from the server.
        /// </summary>
        /// <param name="mail">
        /// User's email address used to identify and authenticate him in the system.
        /// </param>
        /// <param name="pass">
        /// User's password to authenticate him in the system.
        /// </param>
        /// <returns>
        /// User object filled with details on success, otherwise null.
        /// </returns>
        public async Task<User> GetUserAsync(string mail, string pass)
        {
            // Failure pattern shared by every call here. If the device is offline, an
            // InternetUnavailableException is thrown; any other failure becomes null. The check
            // also runs in the catch block, so that exception escapes while all other exceptions
            // are swallowed.
            try
            {
                RestRequest request = new RestRequest();
                request.Method = HttpMethod.Get;
                request.Resource = "users";
                request.AddQueryParameter("mail", mail);
                request.AddQueryParameter("pass", pass);

                IRestResponse<User> response = await this.client.Execute<User>(request);

                // Any success status is accepted. Data is returned as deserialized, so it can
                // still be null.
                if (response.IsSuccess)
                {
                    return response.Data;
                }

                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
            catch (System.Exception ex)
            {
                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
        }

        /// <summary>
        /// Gets tracker details from the server.
        /// </summary>
        /// <param name="trackerId">
        /// Tracker id to identify the object.
        /// </param>
        /// <returns>
        /// Tracker object filled with details on success, otherwise null.
        /// </returns>
        public async Task<Tracker> GetTrackerAsync(int trackerId)
        {
            try
            {
                RestRequest request = new RestRequest();
                request.Method = HttpMethod.Get;
                request.Resource = "trackers/{id}";
                // AddUrlSegment fills the {id} placeholder in the resource.
                request.AddUrlSegment("id", trackerId);

                IRestResponse<Tracker> response = await this.client.Execute<Tracker>(request);

                if (response.IsSuccess)
                {
                    return response.Data;
                }

                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
            catch (System.Exception ex)
            {
                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
        }

        /// <summary>
        /// Gets user's trackers from the server.
        /// </summary>
        /// <param name="userId">
        /// User id to identify him in the system. 
        /// </param>
        /// <returns>
        /// Collection of trackers on success, otherwise null.
        /// </returns>
        public async Task<IList<Tracker>> GetTrackersAsync(int userId)
        {
            try
            {
                RestRequest request = new RestRequest();
                request.Method = HttpMethod.Get;
                request.Resource = "users/{id}/trackers";
                request.AddUrlSegment("id", userId);

                IRestResponse<IList<Tracker>> response = await this.client.Execute<IList<Tracker>>(request);

                if (response.IsSuccess)
                {
                    return response.Data;
                }

                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
            catch (System.Exception ex)
            {
                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
        }

        /// <summary>
        /// Gets tracker's positions from the server.
        /// </summary>
        /// <param name="trackerId">
        /// Tracker id to identify it in the system. 
        /// </param>
        /// <param name="minDateTime">
        /// Zero or minimum datetime of set of records to retrieve. 
        /// </param>
        /// <returns>
        /// Collection of positions on success, otherwise null.
        /// </returns>
        public async Task<IList<Position>> GetPositionsAsync(int trackerId, System.DateTime minDateTime)
        {
            try
            {
                RestRequest request = new RestRequest();
                request.Method = HttpMethod.Get;
                request.Resource = "trackers/{id}/positions";
                request.AddUrlSegment("id", trackerId);
                // The time is converted to UTC, and ToUniversalTime treats an Unspecified value as
                // local. It is formatted with the invariant culture so the text does not follow
                // the device locale. Sub-second precision is dropped and no zone marker is sent.
                request.AddQueryParameter("minDateTime", minDateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));

                IRestResponse<IList<Position>> response = await this.client.Execute<IList<Position>>(request);

                if (response.IsSuccess)
                {
                    return response.Data;
                }

                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
            catch (System.Exception ex)
            {
                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
        }

        /// <summary>
        /// Sets operation mode of a tracker.
        /// </summary>
        /// <param name="trackerId">
        /// Tracker id to identify it in the system.
        /// </param>
        /// <param name="mode">
        /// Tracker's opearion mode.
        /// </param>
        /// <param name="geofenceLatitude">
        /// Center latitude of a geofence area where tracker is allowed only (in geofence mode).
        /// </param>
        /// <param name="geofenceLongitude">
        /// Center longitude of a geofence area where tracker is allowed only (in geofence mode).
        /// </param>
        /// <param name="geofenceRadius">
        /// Radius of a geofence area where tracker is allowed only (in geofence mode).
        /// </param>
        /// <returns>
        /// True on success, otherwise false.
        /// </returns>
        public async Task<bool> SetTrackerModeAsync(int trackerId, TrackerMode mode, double geofenceLatitude, double geofenceLongitude, double geofenceRadius)
        {
            try
            {
                object arguments = null;

                // Geofence centre and radius are sent only in geofence mode. Other modes send just
                // the mode.
                if (mode == TrackerMode.Geofence)
                {
                    arguments = new 
                    { 
                        mode = mode,
                        geofenceLatitude = geofenceLatitude,
                        geofenceLongitude = geofenceLongitude,
                        geofenceRadius = geofenceRadius
                    };
                }
                else
                {
                    arguments = new { mode = mode };
                }

                RestRequest request = new RestRequest();
                request.Method = HttpMethod.Put;
                request.Resource = "trackers/{id}";
                request.AddUrlSegment("id", trackerId);
                request.AddBody(arguments);

                IRestResponse response = await this.client.Execute(request);

                // Only 204 No Content counts as success. Any other status, including other 2xx
                // codes, returns false.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return true;
                }

                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return false;
            }
            catch (System.Exception ex)
            {
                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return false;
            }
        }

        /// <summary>
        /// Sends push token device to the server.
        /// </summary>
        /// <param name="pushToken">
        /// Push token details.
        /// </param>
        /// <returns>
        /// Push token id on success, otherwise -1.
        /// </returns>
        public async Task<int> InsertPushTokenAsync(PushToken pushToken)
        {
            try
            {
                // The device type is sent as the enum member name, not its number.
                var arguments = new 
                { 
                    userId = pushToken.UserId,
                    deviceType = pushToken.DeviceType.ToString(),
                    value = pushToken.Value
                };

                RestRequest request = new RestRequest();
                request.Method = HttpMethod.Post;
                request.Resource = "pushTokens";
                request.AddBody(arguments);

                IRestResponse response = await this.client.Execute(request);

                // Only 201 Created counts as success. The new id is the last path segment of the
                // Location header, so ".../pushTokens/42" gives 42.
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    // A missing header or a non-numeric segment throws here. The catch block then
                    // returns -1 if the device is online.
                    string location = response.Headers.GetValues("Location").First(); 
                    int startPos = location.LastIndexOf("/") + 1; 
                    return int.Parse(location.Substring(startPos));
                }

                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return -1;
            }
            catch (System.Exception ex)
            {                
                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return -1;
            }
        }

        /// <summary>
        /// Returns the notifications for a push token, or null on failure.
        /// </summary>
        public async Task<IList<PushNotification>> GetPushNotificationsAsync(int pushTokenId)
        {
            try
            {
                RestRequest request = new RestRequest();
                request.Method = HttpMethod.Get;
                request.Resource = "pushTokens/{id}/pushNotifications";
                request.AddUrlSegment("id", pushTokenId);

                IRestResponse<IList<PushNotification>> response = await this.client.Execute<IList<PushNotification>>(request);

                if (response.IsSuccess)
                {
                    return response.Data;
                }

                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
            catch (System.Exception ex)
            {
                await this.ThrowExceptionIfInternetIsUnavailableAsync();
                return null;
            }
        }

        /// <summary>
        /// Throws InternetUnavailableException in case the device is offline.
        /// </summary>
        private async Task ThrowExceptionIfInternetIsUnavailableAsync()
        {
            // Reachability is checked only after a call has failed. An offline device therefore
            // surfaces as an exception, not as a null or -1 result.
            if (await Reachability.GetIsInternetAvailableAsync() == false)
            {
                throw new InternetUnavailableException();
            }
        }
    }
}
