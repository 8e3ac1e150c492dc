/*
 * Starts one of four kinds of discovery for a storage: a regular scan, a single file, polling
 * real-time, or event-based real-time. Subclasses supply the discovery objects through three
 * factory methods, and each Start method obtains one and makes a single call on it. Both real-time
 * paths first check the storage's new-files configuration. Unless it is enabled with the matching
 * handling type, they log a message and return without doing any work.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

/// <summary>
///     The class that handles the two types of discovery for the files.
/// </summary>
internal abstract class StorageHandler : IStorageHandler
{

    protected abstract IStorageDiscovery CreateRegularDiscovery(Storage storage, CancellationToken cancellationToken = default);
    protected abstract IStorageDiscovery CreateRealTimeDiscovery(Storage storage, CancellationToken cancellationToken = default);
    /// <summary>
    /// Only the single-file factory receives the file details; the discovery call itself takes just
    /// the storage and the scan.
    /// </summary>
    protected abstract IStorageDiscovery CreateProcessAFileDiscovery(Storage storage, FileDiscoveryDetails discoveryDetails, CancellationToken cancellationToken = default);

    /// <inheritdoc />
    public async Task StartRegular(DiscoveryData discoveryData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await CreateRegularDiscovery(discoveryData.Storage, cancellationToken).DiscoverFiles(discoveryData.Storage, discoveryData.Scan, cancellationToken).ConfigureAwait(false);
    }

    public async Task StartProcessFile(DiscoveryData discoveryData, FileDiscoveryDetails details, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await CreateProcessAFileDiscovery(discoveryData.Storage, details, cancellationToken).DiscoverSingleFile(discoveryData.Storage, discoveryData.Scan, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task StartRealTime(DiscoveryData discoveryData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var storage = discoveryData.Storage;
        // Polling real-time runs only when new-files scanning is enabled and set to polling; a
        // storage configured for event-based handling is skipped here.
        if (!IsRealTimeEnabled(storage, NewFilesHandlingType.Polling))
        {
            return;
        }

        await CreateRealTimeDiscovery(storage, cancellationToken).DiscoverFiles(storage, discoveryData.Scan, cancellationToken).ConfigureAwait(false);
    }

    public async Task StartEventBasedRealTime(DiscoveryData discoveryData, WebHookMetadata? webHookMetadata = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var storage = discoveryData.Storage;
        if (!IsRealTimeEnabled(storage, NewFilesHandlingType.EventBased))
        {
            return;
        }

        var realTimeDiscovery = CreateRealTimeDiscovery(storage, cancellationToken);
        // The same real-time discovery object serves both event-based paths. Whether webhook
        // metadata is present decides between DiscoverEventBasedFile and
        // EnableEventBasedDiscovery.
        if (webHookMetadata is not null)
        {
            await realTimeDiscovery.DiscoverEventBasedFile(discoveryData.Storage, discoveryData.Scan, webHookMetadata, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            await realTimeDiscovery.EnableEventBasedDiscovery(discoveryData.Storage, discoveryData.Scan, cancellationToken).ConfigureAwait(false);
        }
    }

    private static bool IsRealTimeEnabled(Storage storage, NewFilesHandlingType handlingType)
    {
        // For example, enabled with handling type Polling returns true for StartRealTime but false
        // for StartEventBasedRealTime, which then logs and stops.
        var isRealTimeEnabled = storage.ScanConfig.NewFilesScanConfig;
        if (isRealTimeEnabled.IsEnabled && isRealTimeEnabled.HandlingType == handlingType)
        {
            return true;
        }
            
        // The same message is logged whether the feature is off or is only set to the other
        // handling type.
        ServiceLogger.Log(LoggerName.Default, $"RTP scan for storage {storage.Name} not starting because it was already disabled", LogLevel.Information);
        return false;

    }
}

/// <summary>
/// Both properties start as null and must be set in the initializer before any Start method reads
/// them.
/// </summary>
internal sealed class DiscoveryData
{
    public Storage Storage { get; init; } = null!;
        
    public Scan Scan { get; init; } = null!;
}
