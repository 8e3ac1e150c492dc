/*
 * Deletes a set of scans from one storage in a fixed order. It validates the request, loads the
 * listed scans and keeps the Instant, Scheduled and RealTime ones, and deletes files for all of
 * those. It then deletes scan records and cache entries for the Instant and Scheduled ones only.
 * Each step that fails returns early with its own result code, and steps already done are not
 * undone, so a record failure leaves the files already deleted. DeletedScans carries the filtered
 * list on every path after filtering, whether the deletes succeeded or not.
 */
using FluentValidation;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal class DeleteScansCommandHandler : IRequestHandler<DeleteScansCommandRequest, DeleteScansCommandResponse>
{
    private readonly IScanProvider _scanProvider;
    private readonly IFileProvider _fileProvider;
    private readonly IScanCacheManager _scanCacheManager;
    private readonly IValidator<DeleteScansCommandRequest> _validator;
    private readonly IValidationResultService<DeleteScansCommandResponse> _validationResultService;

    public DeleteScansCommandHandler(
        IScanProvider scanProvider,
        IFileProvider fileProvider,
        IScanCacheManager scanCacheManager,
        IValidator<DeleteScansCommandRequest> validator,
        IValidationResultService<DeleteScansCommandResponse> validationResultService)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _scanCacheManager = scanCacheManager ?? throw new ArgumentNullException(nameof(scanCacheManager));
        _validator = validator ?? throw new ArgumentNullException(nameof(validator));
        _validationResultService = validationResultService ?? throw new ArgumentNullException(nameof(validationResultService));
    }

    public async Task<DeleteScansCommandResponse> Handle(DeleteScansCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Cancellation is checked once up front and then passed to every awaited call.
        var validationResult = await _validator.ValidateAsync(request, cancellationToken).ConfigureAwait(false);
        if (!validationResult.IsValid)
        {
            // An invalid request never reaches storage; the response shape comes from the shared
            // validation result service.
            return _validationResultService.GetResult(validationResult);
        }

        List<Scan> instantScheduledAndRtpScansFromList;

        try
        {
            var scansFromList = await _scanProvider
                                     .GetScansFromListByStorageId(request.StorageId, request.ScanIds, cancellationToken)
                                     .ConfigureAwait(false);

            // Scans of any other type are dropped here and left untouched by every later step.
            // Example: ids for an Instant scan, a RealTime scan and a scan of another type give a
            // list of two. Both lose their files, only the Instant one loses its record and cache,
            // and both are returned in DeletedScans.
            instantScheduledAndRtpScansFromList = scansFromList
                                                 .Where(s => s.ScanType is ScanType.Instant or ScanType.Scheduled or ScanType.RealTime)
                                                 .ToList();
        }
        catch (Exception)
        {
            // Any exception from the lookup or the filter is logged without its details and turned
            // into a result code rather than rethrown.
            ServiceLogger.LogError(LoggerName.Main, "Unable to retrieve scans from the provided list of IDs.");
            return new DeleteScansCommandResponse { Result = DeleteScansCommandResponse.ResultType.FailedToFilterInstantScheduledAndRtpScans };
        }

        var instantScheduledAndRtpScansIdsFromList = instantScheduledAndRtpScansFromList.ConvertAll(e => e.Id);

        // delete the instant, scheduled and rtp scan files
        var dbDeleteFilesResult = await _fileProvider.DeleteAllFromMultipleScans(instantScheduledAndRtpScansIdsFromList, cancellationToken).ConfigureAwait(false);

        // A null result is reported like an unacknowledged delete, but without a log entry.
        if (dbDeleteFilesResult is null)
        {
            return new DeleteScansCommandResponse
            {
                Result = DeleteScansCommandResponse.ResultType.FailedToDeleteFiles,
                DeletedScans = instantScheduledAndRtpScansFromList
            };
        }

        if (!dbDeleteFilesResult.IsAcknowledged)
        {
            ServiceLogger.LogError(LoggerName.Main, "Unable to clean up all files for selected scans.");
            return new DeleteScansCommandResponse
            {
                Result = DeleteScansCommandResponse.ResultType.FailedToDeleteFiles,
                DeletedScans = instantScheduledAndRtpScansFromList
            };
        }

        // Zero deleted files is not an error; it only skips the log line.
        if (dbDeleteFilesResult.DeletedCount > 0)
        {
            ServiceLogger.Log(LoggerName.Main, $"Cleaned up {dbDeleteFilesResult.DeletedCount} files from selected scans.");
        }

        // delete the instant and scheduled scans
        var instantAndScheduledScanIdsFromList = instantScheduledAndRtpScansFromList
                                                .Where(s => s.ScanType is ScanType.Instant or ScanType.Scheduled)
                                                .Select(s => s.Id)
                                                .ToList();

        // RealTime scans are left out of this id list, so their records survive even though their
        // files were removed above.
        var dbDeleteScansResult = await _scanProvider.DeleteMany(instantAndScheduledScanIdsFromList, cancellationToken).ConfigureAwait(false);

        if (dbDeleteScansResult is null)
        {
            return new DeleteScansCommandResponse
            {
                Result = DeleteScansCommandResponse.ResultType.Failed,
                DeletedScans = instantScheduledAndRtpScansFromList
            };
        }

        if (!dbDeleteScansResult.IsAcknowledged)
        {
            ServiceLogger.LogError(LoggerName.Main, "Unable to clean up all selected scans.");
            return new DeleteScansCommandResponse
            {
                Result = DeleteScansCommandResponse.ResultType.Failed,
                DeletedScans = instantScheduledAndRtpScansFromList
            };
        }

        if (dbDeleteScansResult.DeletedCount > 0)
        {
            ServiceLogger.Log(LoggerName.Main, $"Cleaned up {dbDeleteScansResult.DeletedCount} scans.");
        }

        // delete the scan caches
        await _scanCacheManager.DeleteByScanIds(instantAndScheduledScanIdsFromList, cancellationToken).ConfigureAwait(false);
        
        // The cache deletion above returns nothing that is checked, so Success depends only on the
        // file and record deletes.
        return new DeleteScansCommandResponse
        {
            Result = DeleteScansCommandResponse.ResultType.Success,
            DeletedScans = instantScheduledAndRtpScansFromList
        };
    }
}
