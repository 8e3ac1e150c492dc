/*
 * Declares a factory that derives a storage type validator from an update storage request.
 */
namespace jalridex.mdcs.api.gateway
{
  public interface IStorageTypeValidatorFactory
  {
    IStorageTypeValidator CreateStorageTypeValidator(UpdateStorageCommandRequest request);
  }
}
