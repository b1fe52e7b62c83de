/*
 * Tracker operating modes with explicit values, where no member has value four.
 */
namespace ValneTra.BusinessLayer
{
  public enum TrackerMode
  {
    Sleep = 1,
    Live = 2,
    Geofence = 3,
    Alarm = 5
  }
}
