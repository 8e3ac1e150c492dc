/*
 * Returns the storage handler for a given storage.
 */
namespace jalridex.mdcs.discovery.service;

internal interface IStorageHandlerServiceFactory
{
    IStorageHandler CreateStorageHandler(Storage storage);
}
