/*
 * Contract requiring a settable integer Id on every implementing entity.
 */
namespace ValneTra.BusinessLayer.Contracts
{
  public interface IBusinessEntity
  {
    int Id { get; set; }
  }
}
