using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

/// <summary>
/// This is the handler class that is triggered when a batch of files is discovered in OneDrive.
/// </summary>
public sealed class OneDriveBatchFilesDiscoveredHandler
{
    /// <summary>
    /// The event handler for the <see cref="OneDriveBatchFilesDiscoveredHandler"/> class.
    /// </summary>
    public event EventHandler<OneDriveBatchFilesDiscoveredHandlerArgs>? OneDriveBatchFilesDiscoveredEventHandler;

    /// <summary>
    /// This method triggers <see cref="OneDriveBatchFilesDiscoveredHandler"/>.
    /// </summary>
    /// <param name="batchDriveFiles">Information about the drive files.</param>
    /// <param name="scan">Information related to a scan of a files storage.</param>
    /// <param name="cancellationToken">Provides the ability to cancel the triggering when it was requested.</param>
    internal void TriggerBatchFilesDiscovered(IEnumerable<OneDriveFile> batchDriveFiles, Scan scan, CancellationToken cancellationToken)
    {
        // Checked before and again in OnBatchFilesDiscovered, so a cancelled token never builds
        // the args or reaches subscribers.
        cancellationToken.ThrowIfCancellationRequested();
        OnBatchFilesDiscovered(this, batchDriveFiles, scan, cancellationToken);
    }

    private void OnBatchFilesDiscovered(object? s, IEnumerable<OneDriveFile> batchDriveFiles, Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The delegate is copied to a local first, so a subscriber removed on another thread
        // between the null check and the call cannot cause a NullReferenceException.
        var handler = OneDriveBatchFilesDiscoveredEventHandler;
        var filesArgs = new OneDriveBatchFilesDiscoveredHandlerArgs
        {
            BatchDriveFiles = batchDriveFiles,
            Scan = scan,
            CancellationToken = cancellationToken
        };
        // Subscribers run synchronously on the caller's thread, so the discovering loop waits for
        // every handler before it fetches the next page.
        handler?.Invoke(s, filesArgs);
    }
}
