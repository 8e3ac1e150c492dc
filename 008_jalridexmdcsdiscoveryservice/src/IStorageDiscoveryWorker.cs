/*
 * Defines the worker lifecycle: Start it with a token, enqueue inputs, then await StopWork.
 */
namespace jalridex.mdcs.discovery.service;

internal interface IStorageDiscoveryWorker
{
    void Start(CancellationToken cancellationToken);
    void EnqueueToWork(ProcessorInput processorInput);
    Task StopWork();
}
