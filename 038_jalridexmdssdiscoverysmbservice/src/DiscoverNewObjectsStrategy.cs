/*
 * Process splits the batch by last-modified time against the real-time start date and logs the
 * older objects through the aggregator. It then hands the rest to an internal
 * DiscoverAllObjectsStrategy, so per-object error handling matches that strategy.
 */
using jalridex.mdss.caching;
using jalridex.mdss.grpc.client;
using Serilog;

namespace jalridex.mdss.discovery.smb.service;

/// <summary>
/// Only objects written since real-time processing started are discovered; older ones are logged
/// once (the log aggregator keeps repeated polls quiet).
/// </summary>
internal sealed class DiscoverNewObjectsStrategy : IDiscoveryHandlingStrategy
{
    private readonly IDiscoveryHandlingStrategy _discoverAll;
    private readonly ICommonLogAggregator _commonLogAggregator;

    public DiscoverNewObjectsStrategy(IObjectDiscoveryHandler objectDiscoveryHandler, ICommonLogAggregator commonLogAggregator)
    {
        _discoverAll = new DiscoverAllObjectsStrategy(objectDiscoveryHandler);
        _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
    }

    public async Task Process(IEnumerable<SmbObject> smbObjects, SmbStorageMessage storageMessage, ScanMessage scanMessage, CancellationToken cancellationToken = default)
    {
        var startDate = scanMessage.ScanConfig.RealTimeScanConfig!.StartDate;
        // LastModifiedDate is converted to UTC before the comparison, and a time equal to the
        // start date counts as new. A lookup returns an empty sequence for a key with no members,
        // so an all-new or all-old batch still works with both indexers below.
        var objects = smbObjects.ToLookup(o => o.LastModifiedDate.ToUniversalTime() >= startDate);
        foreach (var olderObject in objects[false])
        {
            var message = $"Object ({olderObject.Path}, {olderObject.Size}) was added before Real Time Processing started on {startDate}";
            // The key is the scan id joined with the path, so the aggregator judges each path once
            // per scan.
            if (await _commonLogAggregator.ShouldLog(scanMessage.Id + olderObject.Path, nameof(DiscoverNewObjectsStrategy), message, cancellationToken).ConfigureAwait(false))
            {
                Log.Information(message);
            }
        }

        await _discoverAll.Process(objects[true], storageMessage, scanMessage, cancellationToken).ConfigureAwait(false);
    }
}
