/*
 * Application editions, with Lite as zero and so the default value.
 */
namespace ValneTra.BusinessLayer
{
  public enum AppEdition
  {
    Lite = 0,
    Normal = 1
  }
}
