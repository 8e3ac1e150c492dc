/*
 * Returns the items processor to use for a given storage.
 */
namespace jalridex.mdcs.discovery.service;

internal interface IItemsProcessorFactory
{
    IItemsProcessor Create(Storage storage);
}
