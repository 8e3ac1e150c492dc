/*
 * Holds the cancelled branch of ObjectDiscoveryFinishedOnDemandHandler. HandleFileAlreadyCancelled
 * sets ProcessingState to Canceled on the file row named in the event, then on each listed
 * file-version row.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.discovery.service;

internal sealed partial class ObjectDiscoveryFinishedOnDemandHandler
{
    /// <summary>
    /// The scan was cancelled while the object was re-discovered: its file and version entries are marked cancelled.
    /// </summary>
    private static async Task HandleFileAlreadyCancelled(
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        IFileRepository fileRepository,
        IFileVersionRepository fileVersionRepository,
        CancellationToken cancellationToken)
    {
        await fileRepository.Update(objectDiscoveryFinishedEvent.ObjectInformation.Id,
            s => s.SetProperty(f => f.ProcessingState, ProcessingState.Canceled), cancellationToken);

        // A null version list counts as empty, so only the file row changes. The version updates
        // run one at a time, each awaited before the next.
        foreach (var fileVersion in objectDiscoveryFinishedEvent.FileVersionsInformation ?? [])
        {
            await fileVersionRepository.Update(fileVersion.ObjectInformation.Id,
                s => s.SetProperty(f => f.ProcessingState, ProcessingState.Canceled), cancellationToken);
        }
    }
}
