using System.Collections.Concurrent;
using jalridex.mdcs.common;

namespace jalridex.mdcs.discovery.service;

/// <summary>
///     The class will continuously take new entries from a queue and process them in parallel, until a cancel token is triggered.
/// </summary>
internal sealed class StorageDiscoveryWorker : IStorageDiscoveryWorker, IDisposable
{
    /// <summary>
    ///     The queue to which we add new messages.
    /// </summary>
    private readonly BlockingCollection<ProcessorInput> _inputQueue  = new();

    /// <summary>
    ///     The task object that represents the job.
    /// </summary>
    private Task? _processingTask;

    /// <summary>
    ///     The internal Cancellation Token Source.
    /// </summary>
    private CancellationTokenSource? _internalCts;

    /// <summary>
    ///     The input item processor.
    /// </summary>
    private readonly IItemsProcessor _itemsProcessor;

    public StorageDiscoveryWorker(IItemsProcessor itemsProcessor)
    {
        _itemsProcessor = itemsProcessor ?? throw new ArgumentNullException(nameof(itemsProcessor));
    }

    /// <inheritdoc />
    public void Start(CancellationToken cancellationToken)
    {
        // Leftover items from an earlier run are drained before starting; Take blocks, and a
        // cancelled token throws OperationCanceledException here.
        while (!IsQueueEmpty())
        {
            _inputQueue.Take(cancellationToken);
        }
        // A fresh source is made on each start, so StopWork only stops this run; the source from
        // the previous run is not disposed here.
        _internalCts = new CancellationTokenSource();

        // Started without awaiting: Start returns at once, and StopWork awaits the task that is
        // kept here.
        _processingTask = DoWork(cancellationToken);
    }

    /// <inheritdoc />
    public void EnqueueToWork(ProcessorInput smbProcessorInput)
    {
        _inputQueue.Add(smbProcessorInput);
    }

    /// <summary>
    ///     Stops the worker.
    /// </summary>
    public async Task StopWork()
    {
        // Requires Start to have run first; otherwise both fields are null and this throws.
        _internalCts!.Cancel();
        // The internal cancel only stops the loop once the queue is empty, so this await lasts
        // until queued items are processed.
        await _processingTask!.ConfigureAwait(false);
    }

    private bool IsQueueEmpty()
    {
        return _inputQueue.Count == 0;
    }

    /// <summary>
    ///     The action of processing items. This method will take DegreeOfParallelismEnv number of items from the queue and
    ///     then send them in parallel to be processed.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    private async Task DoWork(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // The internal stop is checked together with an empty queue, so a stop request lets
            // the remaining items finish.
            if (_internalCts!.Token.IsCancellationRequested && IsQueueEmpty())
            {
                return;
            }

            if (IsQueueEmpty())
            {
                //if the queue is empty, then we don't want to be in a tight loop and just get stuck in it until
                //the queue becomes populated with new items
                await Task.Delay(100, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                var itemsInQueue = new List<ProcessorInput>();

                // Takes at most DegreeOfParallelismEnv items per round, fewer if the queue runs
                // out. With a value of 4 and 10 queued items, the rounds hold 4, 4 and 2 items.
                for (var i = 0; i < EnvironmentVariable.DegreeOfParallelismEnv; i++)
                {
                    if (_inputQueue.TryTake(out var smbProcessorInput))
                    {
                        itemsInQueue.Add(smbProcessorInput);
                    }
                }

                // Each round finishes completely before the next one is taken, so a slow item
                // holds back the whole round.
                await itemsInQueue.WhenAllThrottled(async itemToProcess =>
                    {
                        await _itemsProcessor.ProcessItems(itemToProcess, cancellationToken).ConfigureAwait(false);
                    }, EnvironmentVariable.DegreeOfParallelismEnv, cancellationToken).
                    ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    ///     Dispose the internal resources.
    /// </summary>
    public void Dispose()
    {
        // Does not cancel or await the processing task, so StopWork should be called before this.
        _internalCts?.Dispose();
        _inputQueue?.Dispose();
    }
}
