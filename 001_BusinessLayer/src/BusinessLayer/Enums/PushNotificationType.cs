/*
 * Kinds of push notification numbered from one, so zero matches no member.
 */
namespace ValneTra.BusinessLayer
{
  public enum PushNotificationType
  {
    OutsideGeofence = 1,
    NewPositionInAlarmMode = 2,
    UpdateApp = 3,
  }
}
