using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// The object state changes the stuck and failed object jobs make through the file repository.
/// </summary>
internal static class FileRepositoryExtensions
{
    /// <summary>
    /// An object can be reset while it is still stored under the scan the caller read it from.
    /// </summary>
    internal static async Task<bool> EnsureObjectCanBeReset(this IFileRepository fileRepository, FileBaseDto file, CancellationToken cancellationToken)
    {
        var stored = await fileRepository.GetById(file.Id, cancellationToken);
        return stored != null && stored.ScanId == file.ScanId;
    }

    /// <summary>
    /// Queues the object again with its failure cleared, as discovery does when it re-queues one.
    /// </summary>
    internal static Task<bool> ResetObjectProcessing(this IFileRepository fileRepository, string fileId, CancellationToken cancellationToken) =>
        fileRepository.Update(fileId, f => f
            .SetProperty(x => x.ProcessingState, ProcessingState.Queued)
            .SetProperty(x => x.ExceptionDetails, (string?)null)
            .SetProperty(x => x.DiscoveryStarted, DateTime.UtcNow), cancellationToken);

    internal static Task<bool> MarkObjectAsStuckException(this IFileRepository fileRepository, FileDto file, Exception exception, CancellationToken cancellationToken) =>
        fileRepository.Update(file.Id, f => f
            .SetProperty(x => x.ProcessingState, ProcessingState.Failed)
            .SetProperty(x => x.ExceptionDetails, exception.Message), cancellationToken);

    /// <summary>
    /// Drops the cached scan of the objects, whose counters a reset makes stale, so it is read again.
    /// </summary>
    internal static async Task<bool> DeleteCachePartial(this ICachedProvider<FileDto> fileCachedProvider, string scanId, CancellationToken cancellationToken) =>
        fileCachedProvider is FileCachedProvider provider && await provider.DeleteScanCache(scanId, cancellationToken);
}
