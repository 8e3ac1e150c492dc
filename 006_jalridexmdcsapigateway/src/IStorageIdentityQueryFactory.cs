/*
 * Declares a factory that builds an identity query for a given Storage model.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
  public interface IStorageIdentityQueryFactory
  {
    IStorageIdentityQuery Create(Storage storage);
  }
}
