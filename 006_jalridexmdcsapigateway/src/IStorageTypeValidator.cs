/*
 * Declares a synchronous check of whether a given StorageType is accepted.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
  public interface IStorageTypeValidator
  {
    bool IsStorageTypeValid(StorageType storageType);
  }
}
