/*
 * Holds one tracker's settings, subscription and warranty data as a SQLite row keyed by a
 * caller-supplied Id that is never generated. Its nullable date setters shift Local values to UTC
 * and relabel Unspecified values as UTC, so those dates share one basis. Two helper methods derive
 * a subscription status and a battery percentage from the stored fields. New instances start with
 * ShowOnMap set.
 */
namespace ValneTra.BusinessLayer
{
    using Contracts;
    using SQLite;
    using System;

    public class Tracker : IBusinessEntity
    {
        #region Constructors

        /// <summary>
        /// GetBatteryLevel divides by this track count, and the reading reaches zero percent at
        /// this count.
        /// </summary>
        private const int maxTracks = 14000;
        public Tracker()
        {
            ShowOnMap = true;
        }

        #endregion

        /// <summary>
        /// The Id is not auto-incremented, so Database.SaveItem updates the row with the same Id
        /// when one exists and inserts otherwise.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string SerialNumber { get; set; }
        public int UserId { get; set; }
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public string Icon { get; set; }
        public TrackerType Type { get; set; }
        public bool ShowOnMap { get; set; }
        public TrackerMode Mode { get; set; }
        public int TrackCount { get; set; }
        private DateTime? lastConnected;
        public DateTime? LastConnected
        { 
            get
            {
                return lastConnected;
            }
            set
            {
                lastConnected = value;
                // ToUniversalTime shifts Local values to UTC. The other date setters below follow
                // the same pattern.
                if (lastConnected != null && lastConnected.Value.Kind == DateTimeKind.Local)
                {
                    lastConnected = lastConnected.Value.ToUniversalTime();
                }
                else if (lastConnected != null && lastConnected.Value.Kind == DateTimeKind.Unspecified)
                {
                    // Unspecified keeps its clock value and is only relabeled, so 10:00
                    // Unspecified becomes 10:00 UTC.
                    lastConnected = DateTime.SpecifyKind(lastConnected.Value, DateTimeKind.Utc);
                }
            }
        }
        private DateTime? warrantyEndDate;
        public DateTime? WarrantyEndDate
        { 
            get
            {
                return warrantyEndDate;
            }
            set
            {
                warrantyEndDate = value;
                if (warrantyEndDate != null && warrantyEndDate.Value.Kind == DateTimeKind.Local)
                {
                    warrantyEndDate = warrantyEndDate.Value.ToUniversalTime();
                }
                else if (warrantyEndDate != null && warrantyEndDate.Value.Kind == DateTimeKind.Unspecified)
                {
                    warrantyEndDate = DateTime.SpecifyKind(warrantyEndDate.Value, DateTimeKind.Utc);
                }
            }
        }
        public int SubscriptionId { get; set; }
        private DateTime? subscriptionStartDate;
        public DateTime? SubscriptionStartDate 
        { 
            get
            {
                return subscriptionStartDate;
            }
            set
            {
                subscriptionStartDate = value;
                if (subscriptionStartDate != null && subscriptionStartDate.Value.Kind == DateTimeKind.Local)
                {
                    subscriptionStartDate = subscriptionStartDate.Value.ToUniversalTime();
                }
                else if (subscriptionStartDate != null && subscriptionStartDate.Value.Kind == DateTimeKind.Unspecified)
                {
                    subscriptionStartDate = DateTime.SpecifyKind(subscriptionStartDate.Value, DateTimeKind.Utc);
                }
            }
        }
        private DateTime? subscriptionEndDate;
        public DateTime? SubscriptionEndDate
        {
            get
            {
                return subscriptionEndDate;
            }
            set
            {
                subscriptionEndDate = value;
                if (subscriptionEndDate != null && subscriptionEndDate.Value.Kind == DateTimeKind.Local)
                {
                    subscriptionEndDate = subscriptionEndDate.Value.ToUniversalTime();
                }
                else if (subscriptionEndDate != null && subscriptionEndDate.Value.Kind == DateTimeKind.Unspecified)
                {
                    subscriptionEndDate = DateTime.SpecifyKind(subscriptionEndDate.Value, DateTimeKind.Utc);
                }
            }
        }
        public double GeofenceLatitude { get; set; }
        public double GeofenceLongitude { get; set; }
        public double GeofenceRadius { get; set; }
        public bool UpdateWaiting { get; set; }
        /// <summary>
        /// Unlike the date properties above, these two are stored with whatever kind they are
        /// given.
        /// </summary>
        public DateTime? OnDeviceUpdateTime { get; set; }
        public DateTime? OnDevicePositionsUpdateTime { get; set; }


        /// <summary>
        /// An Id of -1 counts as subscribed with no end date needed. An Id above zero needs an end
        /// date at or after the current UTC time. Zero, other negative ids, or a missing end date
        /// give false. For example, Id 5 with yesterday's end date returns false.
        /// </summary>
        public bool GetHasSubscription()
        {
            return SubscriptionId == -1 ? true : SubscriptionId > 0 ? SubscriptionEndDate != null ? SubscriptionEndDate >= System.DateTime.Now.ToUniversalTime() : false : false;
        }

        public string GetBatteryLevel()
        {
            // Gives the share of the track budget left. TrackCount 3500 gives (1 - 3500/14000) *
            // 100 = 75, and 0 tracks give 100.
            float result = (1.0f - ((float)TrackCount / maxTracks)) * 100.0f;
            // Counts above 14000 would go negative, so they are clamped, and 15000 shows "0%".
            if (result < 0)
                result = 0;
            // The int cast truncates, so 74.9 is shown as "74%".
            return (int)result + "%";
        }
    }
}
