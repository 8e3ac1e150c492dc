/*
 * Decides, for one discovered file, whether its content scan can be skipped by reusing the latest
 * stored core scan result for the same object identity. Handle first rules out reuse cheaply:
 * identity scanning is off, there is no identity, or the identity is NativeOffice or CDRContents.
 * Otherwise it reads the last result header, rejects it if it is too old, matches its scan
 * instance URL against the snapshot's scan pool, fetches the full result and creates a skipped
 * file entry. Any missing piece falls back to normal scanning. Unexpected exceptions yield an
 * Error response that does not skip, while cancellation propagates.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.discovery.service;

internal sealed class DatasetFileBuilderHandler(ICoreScanResultRepository coreScanResultRepository, IObjectEntryService objectEntryService) : IRequestHandler<DatasetFileBuilderRequest, DatasetFileBuilderResponse>
{
    private readonly ICoreScanResultRepository coreScanResultRepository = coreScanResultRepository;
    private readonly IObjectEntryService objectEntryService = objectEntryService;

    /// <summary>
    /// Only TryBuildSkippedFileResponseAsync can produce ShouldSkipFileScan true; every other
    /// outcome tells the caller to scan the file.
    /// </summary>
    public async Task<DatasetFileBuilderResponse> Handle(DatasetFileBuilderRequest request, CancellationToken cancellationToken)
    {
        try
        {
            if (ShouldScanNormally(request))
            {
                return CreateContinueScanningResponse();
            }

            var skippedFileResponse = await TryBuildSkippedFileResponseAsync(request, cancellationToken);
            if (skippedFileResponse != null)
            {
                return skippedFileResponse;
            }

            return CreateContinueScanningResponse();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception filter lets OperationCanceledException reach the caller; any other
            // exception is logged here and turned into the Error response below, which still does
            // not skip.
            Log.Error(ex, "Error occurred while processing identity scan for file {ObjectPath} in scan {ScanId}. The file will be scanned normally instead of skipped",
                request.ObjectInformation.Path, request.DiscoveryData.Scan.Id);
        }

        // Reached only after a logged exception, since every path inside the try returns.
        return new DatasetFileBuilderResponse
        {
            ShouldSkipFileScan = false,
            Result = HandlerResponse.ResultType.Error
        };
    }

    /// <summary>
    /// Returns null to mean "scan normally". Each failed step short-circuits with null: no header,
    /// a stale header, no matching scan instance, or a result deleted in between. The full result
    /// is fetched only after the cheaper header checks pass.
    /// </summary>
    private async Task<DatasetFileBuilderResponse?> TryBuildSkippedFileResponseAsync(DatasetFileBuilderRequest request, CancellationToken cancellationToken)
    {
        // The null-forgiving operator holds because ShouldScanNormally already sent null
        // identities down the normal-scan path.
        var header = await coreScanResultRepository.GetLastHeaderByObjectIdentityId(
            request.objectIdentity!.Id,
            cancellationToken);

        if (header == null ||
            ShouldRescanBasedOnScanDaysInterval(header,
                request.DiscoveryData.Workflow.ScanIntervalDays,
                request.DiscoveryData.Workflow.IsIdentityScanningEnabled))
        {
            return null;
        }

        // A null ScanPool or ScanInstances list also leaves scanInstance null, and URLs are
        // compared ignoring case.
        var scanInstance = request.DiscoveryData.ScanWorkflowSnapshotDto.ScanPool?.ScanInstances?
            .FirstOrDefault(o => string.Equals(o.Url, header.ScanInstanceUrl,
                StringComparison.OrdinalIgnoreCase));

        if (scanInstance == null)
        {
            Log.Warning("No matching ScanInstance found for last CoreScanResult ScanInstanceUrl {ScanInstanceUrl}",
                header.ScanInstanceUrl);
            return null;
        }

        // A second read by header.Id is needed because the header lacks the full result, and the
        // row can vanish between the two reads.
        var coreScanResult = await coreScanResultRepository.GetById(header.Id, cancellationToken);

        if (coreScanResult is null)
        {
            Log.Warning("CoreScanResult {Id} was deleted between header and full fetch", header.Id);
            return null;
        }

        var entry = await objectEntryService.CreateFileSkippedEntry(
            request.DiscoveryData.Scan,
            request.DiscoveryData.Storage,
            request.DiscoveryData.ScanWorkflowSnapshotDto,
            request.ObjectInformation,
            request.objectIdentity,
            coreScanResult,
            cancellationToken);
        Log.Information("Object  {ObjectPath} discovery was skipped because it was already scanned recently",
            request.ObjectInformation.Path);

        // ScanInstance is the pool member whose URL matched the reused result's header.
        return new DatasetFileBuilderResponse
        {
            ShouldSkipFileScan = true,
            FileDto = entry,
            ScanInstance = scanInstance,
            Result = HandlerResponse.ResultType.Success
        };
    }

    private static DatasetFileBuilderResponse CreateContinueScanningResponse()
    {
        return new DatasetFileBuilderResponse
        {
            ShouldSkipFileScan = false,
            Result = HandlerResponse.ResultType.Success
        };
    }

    private static bool ShouldScanNormally(DatasetFileBuilderRequest request)
    {
        return !request.DiscoveryData.Workflow.IsIdentityScanningEnabled ||
               request.objectIdentity == null ||
               IsCdrObject(request.objectIdentity);
    }

    private static bool IsCdrObject(ObjectIdentityDto objectIdentity)
    {
        return objectIdentity.Type is ObjectIdentityType.NativeOffice or ObjectIdentityType.CDRContents;
    }

    /// <summary>
    /// True means the stored result is too old to reuse. A missing, zero or negative interval, or a
    /// header without LastUpdated, returns false, so the result is reused with no age limit.
    /// </summary>
    private static bool ShouldRescanBasedOnScanDaysInterval(CoreScanResultHeader header,
        int? scanIntervalDays,
        bool isIdentityScanningEnabled)
    {
        if (!isIdentityScanningEnabled || !scanIntervalDays.HasValue || scanIntervalDays.Value <= 0)
        {
            return false;
        }

        if (!header.LastUpdated.HasValue)
        {
            return false;
        }
        // Example: with an interval of 7, a result last updated 7.5 days ago gives 7.5 > 7 and a
        // rescan, while exactly 7.0 days is still reused. The subtraction ignores DateTime.Kind,
        // so LastUpdated is treated as UTC.
        return (DateTime.UtcNow - header.LastUpdated.Value).TotalDays > scanIntervalDays.Value;
    }
}
