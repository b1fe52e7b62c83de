/*
 * Stores one recorded tracker location as a SQLite row with an auto-incremented key, normalizes
 * its timestamp kind when set, and renders itself as JSON text. Repository filters and orders
 * these rows by TrackerId and Timestamp.
 */
namespace ValneTra.BusinessLayer
{
    using Contracts;
    using SQLite;
    using Newtonsoft.Json;
    using System;

    public class Position : IBusinessEntity
    {
        #region Constructors

        public Position()
        { }

        #endregion

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int TrackerId { get; set; }
        public int Type { get; set; }

        private DateTime timestamp;

        public double Lat { get; set; }
        public double Lng { get; set; }
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
        public DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
                // An Unspecified time is relabeled as UTC without shifting its clock value. Local
                // and Utc values are kept as given.
                if (timestamp.Kind == DateTimeKind.Unspecified)
                {
                    timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
                }
            }
        }
    }
}
