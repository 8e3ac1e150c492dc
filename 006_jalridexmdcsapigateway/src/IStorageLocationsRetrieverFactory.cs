/*
 * Declares an internal factory that creates a locations retriever for a given Storage model.
 */
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
  internal interface IStorageLocationsRetrieverFactory
  {
    IStorageLocationsRetriever Create(Storage storage);
  }
}
