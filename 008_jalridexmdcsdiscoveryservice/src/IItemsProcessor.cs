/*
 * Processes one ProcessorInput asynchronously under the given cancellation token.
 */
namespace jalridex.mdcs.discovery.service;

internal interface IItemsProcessor
{
    Task ProcessItems(ProcessorInput processorInput, CancellationToken cancellationToken);
}
