/*
 * Tracker kinds, with Tracker as zero and so the default value.
 */
namespace ValneTra.BusinessLayer
{
  public enum TrackerType
  {
    Tracker = 0,
    Dummy = 1,
    Sticker = 2
  }
}
