/*
 * Declares an internal factory that creates a users retriever for a given Storage model.
 */
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
  internal interface IStorageUsersRetrieverFactory
  {
    IStorageUsersRetriever Create(Storage storage);
  }
}
