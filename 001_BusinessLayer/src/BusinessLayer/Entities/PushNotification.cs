/*
 * Push notification record for one tracker, stored through SQLite with Id as its primary key.
 */
using System;
using ValneTra.BusinessLayer;
using ValneTra.BusinessLayer.Contracts;
using SQLite;

namespace ValneTra.BusinessLayer
{
  public class PushNotification : IBusinessEntity
  {
    public PushNotification()
    {
      // Set here so that every constructed notification starts flagged as new.
      this.New = true;
    }

    [PrimaryKey]
    public int Id { get; set; }

    public int TrackerId { get; set; }

    public PushNotificationType Type { get; set; }

    public DateTime Created { get; set; }

    public bool New { get; set; }
  }
}
