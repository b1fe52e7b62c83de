/*
 * Device platforms numbered from one, so zero matches no member.
 */
namespace ValneTra.BusinessLayer
{
  public enum DeviceType
  {
    Android = 1,
    iOS = 2,
    WindowsPhone = 3
  }
}
