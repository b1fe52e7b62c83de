/*
 * Push token stored per user and device type, with Id as the SQLite primary key.
 */
using ValneTra.BusinessLayer;
using ValneTra.BusinessLayer.Contracts;
using SQLite;

namespace ValneTra.BusinessLayer
{
  public class PushToken : IBusinessEntity
  {
    public PushToken()
    {
    }

    [PrimaryKey]
    public int Id { get; set; }

    public int UserId { get; set; }

    public DeviceType DeviceType { get; set; }

    public string Value { get; set; }
  }
}
