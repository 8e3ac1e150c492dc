/*
 * Marks one file as failed in three ordered steps: it writes the failed state through the file
 * cache and flushes it, drops the file's cache entry, then clears its remediation status cache. A
 * failed flush ends the handler early, so the later cleanup runs only once the failed state is
 * stored. Every exception inside Handle is logged and swallowed, so the request never faults.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Handles cleanup when a file processing is halted due to user cancellation or failure
/// </summary>
internal sealed class MarkFileAsFailedRequestHandler : IRequestHandler<MarkFileAsFailedRequest>
{
    private readonly IWriteThroughCachedProvider<FileDto> _fileCachedProvider;
    private readonly IRemediationStatusCachedProvider _remediationStatusCachedProvider;

    public MarkFileAsFailedRequestHandler(
        IWriteThroughCachedProvider<FileDto> fileCachedProvider,
        IRemediationStatusCachedProvider remediationStatusCachedProvider)
    {
        _fileCachedProvider = fileCachedProvider ?? throw new ArgumentNullException(nameof(fileCachedProvider));
        _remediationStatusCachedProvider = remediationStatusCachedProvider ?? throw new ArgumentNullException(nameof(remediationStatusCachedProvider));
    }

    public async Task Handle(MarkFileAsFailedRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Update the file state to failed
            if (!await _fileCachedProvider.WriteToCacheAndFlushAsync(request.fileId, cachedFile =>
            {
                // Each failure adds one to the retry count and stamps the failure time in UTC; for
                // example, a stored count of 2 becomes 3.
                cachedFile.ProcessingState = ProcessingState.FailedProcessing;
                cachedFile.FileProcessingDetails.ProcessingFailedTime = DateTime.UtcNow;
                cachedFile.FileProcessingDetails.ProcessingRetryCount++;
                cachedFile.ExceptionDetails = request.ErrorMessage;
            }, cancellationToken))
            {
                Log.Warning("Failed to flush file {FileId} changes to database while marking the processing as failed", request.fileId);
                // Returning here keeps the cache entry and the status cache intact when the
                // database did not receive the failed state.
                return;
            }

            // Clean up the cache entry
            if (!await _fileCachedProvider.InvalidateEntry(request.fileId, cancellationToken))
            {
                // An invalidation failure is only logged; status cleanup still runs.
                Log.Warning("Failed to invalidate cache entry for file {FileId}", request.fileId);
            }
            
            // Clean up the remediation status cache entry
            await _remediationStatusCachedProvider.CleanupFileCache(request.fileId, cancellationToken);

            Log.Information("Successfully marked file {FileId} as failed due to: {ErrorMessage}",
                request.fileId, request.ErrorMessage);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error occurred while marking file {FileId} as failed", request.fileId);
        }
    }
}
