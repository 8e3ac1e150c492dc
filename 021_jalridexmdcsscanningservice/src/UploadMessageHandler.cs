/*
 * Tracks upload progress for UploadRestRequest sends. It writes the progress to the file's cached
 * record and, for files over 25 MB, to the file repository as well. SendAsync subscribes a
 * progress callback for the duration of one send. UploadProgress throttles the events using a
 * static per-request dictionary shared by all handler instances. UploadProgressInDb opens its own
 * DI scope, sets the request's tenant, and performs the writes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using System.Net.Http.Handlers;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdcs.scanning.service;

public sealed class UploadMessageHandler(IServiceScopeFactory serviceScopeFactory) : ProgressMessageHandler
{
    private Microsoft.Extensions.DependencyInjection.IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Events from senders other than UploadRestRequest, and events arriving after
        // cancellation, are ignored.
        EventHandler<HttpProgressEventArgs> progressHandler = async (s, e) =>
        {
            if (cancellationToken.IsCancellationRequested) return;
            if (s is UploadRestRequest uploadRestRequest) await UploadProgress(uploadRestRequest.RequestId, e, uploadRestRequest, cancellationToken);
        };
        HttpSendProgress += progressHandler;
        try
        {
            return await base.SendAsync(request, cancellationToken);
        }
        finally
        {
            // Unsubscribed in finally so the callback stops firing once this send ends, even when
            // the send fails.
            HttpSendProgress -= progressHandler;
        }
    }

    /// <summary>
    /// Holds the last recorded percentage for each request id. It is static, so it is shared across
    /// handler instances and concurrent uploads.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, int> RequestProgressDictionary = new();
    private const int MinimumSize = 500 * 1024 * 1024; // 500 MB
    private const int SmallFilesThreshold = 25_000_000; // 25 MB
    private const int Denominator = 10;
    private const int DifferenceAmountToShowChanges = 10;
    private const int MaxPercentage = 100;

    private async Task UploadProgress(Guid requestId, HttpProgressEventArgs e, UploadRestRequest uploadRestRequest, CancellationToken cancellationToken)
    {
        // Example: with 20 stored, an event of 31 is recorded and written, while 30 is skipped
        // because it must exceed 20 + 10. Events at 100 or more skip this branch.
        if (RequestProgressDictionary.TryGetValue(requestId, out var requestProgress))
        {
            if (e.ProgressPercentage > requestProgress + DifferenceAmountToShowChanges
                && e.ProgressPercentage < MaxPercentage)
            {
                RequestProgressDictionary.TryUpdate(requestId, e.ProgressPercentage, requestProgress);
                await UploadProgressInDb(e, uploadRestRequest, cancellationToken);
            }
        }
        else
        {
            if (e.ProgressPercentage < MaxPercentage)
            {
                RequestProgressDictionary.TryAdd(requestId, requestProgress);
                await UploadProgressInDb(e, uploadRestRequest, cancellationToken);
            }
        }

        // TryRemove succeeds only once, so exactly one completion event per request reaches
        // UploadProgressInDb and the entry is cleared.
        if (e.ProgressPercentage >= MaxPercentage && RequestProgressDictionary.TryRemove(requestId, out var _))
            await UploadProgressInDb(e, uploadRestRequest, cancellationToken);
    }

    private async Task UploadProgressInDb(HttpProgressEventArgs progressEventArgs, UploadRestRequest restRequest, CancellationToken cancellationToken)
    {
        // A new scope for each write gives fresh scoped services, and their tenant is set from the
        // request before they are used.
        using var scope = _serviceScopeFactory.CreateScope();
        var fileCachedProvider = scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>();
        var fileRepository = scope.ServiceProvider.GetRequiredService<IFileRepository>();

        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        tenantProvider.SetTenantId(restRequest.TenantId);

        // A missing TotalBytes counts as 0, so the file is treated as under 500 MB. Such files
        // skip percentages ending in 1, 5 or 9; for example, 41 is skipped and 40 is written.
        var isSmallFile = progressEventArgs.TotalBytes.GetValueOrDefault() < MinimumSize;
        var critialForBigFiles = new[] { 1, 5, 9 };
        var isCritialForBigFiles = critialForBigFiles.Contains(progressEventArgs.ProgressPercentage % Denominator);
        if (isSmallFile && isCritialForBigFiles)
            return;

        var objectFile = await fileCachedProvider.GetById(restRequest.FileId, cancellationToken);
        if (objectFile is null) return;
        objectFile.Progress.Upload = (short)progressEventArgs.ProgressPercentage;

        var progress = progressEventArgs.ProgressPercentage;
        // Writes happen only for 1 to 99 percent, so the completion call at 100 only updates the
        // fetched object and writes nothing here.
        if (progress is < MaxPercentage and > 0)
        {
            await fileCachedProvider.WriteToCache(restRequest.FileId,
                cachedFile => cachedFile.Progress.Upload = (short)progressEventArgs.ProgressPercentage,
                cancellationToken);

            if (objectFile.Size > SmallFilesThreshold)
            {
                await fileRepository.UpdateProgressUploadIfLessThan100(restRequest.FileId, (short)progressEventArgs.ProgressPercentage, cancellationToken);
                Log.Information("Updated progress for file ID {FileId}", restRequest.FileId);
            }
        }
    }
}
