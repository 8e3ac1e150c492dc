/*
 * Builds the ScanningData bundle for one object by chaining lookups: the file record by ObjectId,
 * the file's scan by ScanId, then the scan's workflow, a scan instance from the pipelines, and the
 * scan's storage. Each lookup needs an id from an earlier one, so the first missing or failing
 * prerequisite ends the call with a response that carries a result type and exception. The private
 * helpers return a tuple whose first item is null exactly when the second item is the error
 * response to return; on success the second item is an empty response that is ignored.
 */
using System.Diagnostics;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.optel;
using MediatR;

namespace jalridex.mdcs.scanning.service
{
    /// <summary>
    /// Only the trace and file providers are null-checked and stored in fields; the other
    /// constructor parameters are used directly as captured primary-constructor parameters.
    /// </summary>
    internal sealed class InitializeScanningDataHandler(
        IReadCachedProvider<NewStorage> storageCachedProvider,
        IReadCachedProvider<WorkflowDto> workflowCachedProvider,
        IReadCachedProvider<ScanDto> scanCachedProvider,
        IPipeline<GetScanInstanceWithLoadDataPipelineRequest, GetScanInstanceWithLoadDataPipelineResponse> getScanInstanceWithLoadDataPipeline,
        IPipeline<GetScanInstancePipelineRequest, GetScanInstancePipelineResponse> getScanInstancePipeline,
        ITraceService traceService,
        IWriteThroughCachedProvider<FileDto> fileCachedProvider
        ) : IRequestHandler<InitializeScanningDataRequest, InitializeScanningDataResponse>
    {
        /// <summary>
        /// A null trace service or file provider fails at construction rather than on the first
        /// Handle call.
        /// </summary>
        private readonly ITraceService _traceService = traceService ?? throw new ArgumentNullException(nameof(traceService));
        private readonly IWriteThroughCachedProvider<FileDto> _fileCachedProvider = fileCachedProvider ?? throw new ArgumentNullException(nameof(fileCachedProvider));

        /// <summary>
        /// Missing file or scan records give Fatal, a scan already Cancelled or Failed gives Failed
        /// with a ResponseKey, and helper errors are passed through; only when all five pieces are
        /// found does it return Success with a filled ScanningData.
        /// </summary>
        public async Task<InitializeScanningDataResponse> Handle(InitializeScanningDataRequest request, CancellationToken cancellationToken)
        {
            // Cancellation is checked once at entry; after this the token only flows into the
            // awaited lookups.
            cancellationToken.ThrowIfCancellationRequested();

            // Create an activity for this server trace
            using var tracer = _traceService.StartActiveSpan(nameof(InitializeScanningDataRequest), ActivityKind.Server);

            // The file must come first because its ScanId is the only key used to find the scan.
            var file = await _fileCachedProvider.GetById(request.ObjectId, cancellationToken);
            if (file is null)
            {
                return new InitializeScanningDataResponse
                {
                    Result = HandlerResponse.ResultType.Fatal,
                    Exception = new MissingDbRecordException($"Failed to process file because db record is missing: File with id {request.ObjectId}", MissingPrerequisite.File)
                };
            }
            // The scan supplies WorkflowId and StorageId for the later lookups.
            var scan = await scanCachedProvider.GetById(file.ScanId, cancellationToken);
            if (scan is null)
            {
                return new InitializeScanningDataResponse
                {
                    Result = HandlerResponse.ResultType.Fatal,
                    Exception = new MissingDbRecordException($"Failed to process file because db record is missing: Scan with id {file.ScanId}", MissingPrerequisite.Scan)
                };
            }

            // Terminal scan states are checked before any workflow, scan instance or storage
            // loading, so no further lookups run for them.
            if (scan.ScanningState == ScanningState.Cancelled)
                return new InitializeScanningDataResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseKey = "ALREADY_CANCELLED",
                    Exception = new OperationCanceledException("Scan was already cancelled")
                };

            if (scan.ScanningState == ScanningState.Failed)
                return new InitializeScanningDataResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseKey = "ALREADY_FAILED",
                    Exception = new ScanFailedException("Scan was already failed")
                };

            // A null workflow means errorResultWorkflow holds a Fatal (not found) or Error
            // (exception) response.
            var workflowResult = await GetWorkflow(scan.WorkflowId, cancellationToken);
            (var workflowDto, var errorResultWorkflow) = (workflowResult.Item1, workflowResult.Item2);
            if (workflowDto is null)
            {
                return errorResultWorkflow;
            }

            // The scan instance is resolved from the incoming event message, not from the scan
            // record.
            var scanInstanceResult = await GetScanInstance(request.Message, cancellationToken);
            (var scanInstance, var errorResultScanInstance) = (scanInstanceResult.Item1, scanInstanceResult.Item2);
            if (scanInstance is null)
            {
                return errorResultScanInstance;
            }

            (var storage, var errorResult) = await GetStorage(scan.StorageId, cancellationToken);
            // Storage is the last prerequisite; request.Passwords is copied into ScanningData as
            // given, without checks.
            if (storage is not null)
            {
                return new InitializeScanningDataResponse
                {
                    ScanningData = new()
                    {
                        File = file,
                        Scan = scan,
                        ScanInstance = scanInstance,
                        Workflow = workflowDto,
                        Storage = storage,
                        Passwords = request.Passwords
                    },
                    Result = HandlerResponse.ResultType.Success
                };
            }
            else
            {
                return errorResult;
            }
        }

        /// <summary>
        /// Tries the load-data pipeline first and falls back to the plain scan-instance pipeline
        /// only when it reports Fatal with NoScanInstanceHealthInformationException. Any exception
        /// thrown here, cancellation included, is caught and turned into an Error response.
        /// </summary>
        private async Task<(ScanInstanceDto?, InitializeScanningDataResponse)> GetScanInstance(ObjectReadyForScanEvent objectReadyForScanEvent, CancellationToken cancellationToken)
        {
            try
            {
                var scanInstanceResult = await getScanInstanceWithLoadDataPipeline.Handle(new GetScanInstanceWithLoadDataPipelineRequest
                {
                    Message = objectReadyForScanEvent
                }, cancellationToken);

                // Example: the load-data pipeline returns Fatal plus
                // NoScanInstanceHealthInformationException, so the same event is sent to
                // getScanInstancePipeline and its outcome alone decides the result.
                if (scanInstanceResult.Result == HandlerResponse.ResultType.Fatal && scanInstanceResult.Exception is NoScanInstanceHealthInformationException)
                {
                    var noHealthInfoRes = await getScanInstancePipeline.Handle(new GetScanInstancePipelineRequest
                    {
                        Message = objectReadyForScanEvent
                    }, cancellationToken);

                    // A non-success fallback result is passed on with its own result type and
                    // message; a generic ScanInstanceException is used only when it carries no
                    // exception.
                    if (noHealthInfoRes.Result != HandlerResponse.ResultType.Success)
                    {
                        return (null, new InitializeScanningDataResponse
                        {
                            Result = noHealthInfoRes.Result,
                            ResponseMessage = noHealthInfoRes.ResponseMessage,
                            Exception = noHealthInfoRes.Exception ?? new ScanInstanceException("Failed to get scan instance", MissingPrerequisite.ScanInstance)
                        });
                    }

                    // Success without a ScanInstance is still treated as Fatal, so callers never
                    // get a null instance paired with a success.
                    if (noHealthInfoRes.ScanInstance is null)
                    {
                        return (null, new InitializeScanningDataResponse
                        {
                            Result = HandlerResponse.ResultType.Fatal,
                            Exception = new ScanInstanceException("Failed to process file, missing scan instance prerequisite: ScanInstance", MissingPrerequisite.ScanInstance)
                        });
                    }

                    // The empty response is a placeholder; the caller looks only at the non-null
                    // instance.
                    return (noHealthInfoRes.ScanInstance, new InitializeScanningDataResponse());
                }

                // Any other non-success result (including Fatal with a different exception) is
                // passed on without the fallback.
                if (scanInstanceResult.Result != HandlerResponse.ResultType.Success)
                {
                    return (null, new InitializeScanningDataResponse
                    {
                        Result = scanInstanceResult.Result,
                        ResponseMessage = scanInstanceResult.ResponseMessage,
                        Exception = scanInstanceResult.Exception ?? new ScanInstanceException("Failed to get scan instance", MissingPrerequisite.ScanInstance)
                    });
                }

                if (scanInstanceResult.ScanInstance is null)
                {
                    return (null, new InitializeScanningDataResponse
                    {
                        Result = HandlerResponse.ResultType.Fatal,
                        Exception = new ScanInstanceException("Failed to process file, missing scan instance prerequisite: ScanInstance", MissingPrerequisite.ScanInstance)
                    });
                }

                return (scanInstanceResult.ScanInstance, new InitializeScanningDataResponse());
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception of the
                // ScanInstanceException.
                return (null, new InitializeScanningDataResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    Exception = new ScanInstanceException("An error occurred while retrieving scan instance", ex, MissingPrerequisite.ScanInstance)
                });
            }
        }

        /// <summary>
        /// Returns (workflow, placeholder) when found, (null, Fatal) when the cache has no record,
        /// and (null, Error) when the lookup throws anything but OperationCanceledException.
        /// </summary>
        private async Task<(WorkflowDto?, InitializeScanningDataResponse)> GetWorkflow(string workflowId, CancellationToken cancellationToken)
        {
            // Cancellation thrown here or inside the try escapes to the caller instead of becoming
            // an Error response.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var workflowDto = await workflowCachedProvider.GetById(workflowId, cancellationToken);
                if (workflowDto is null)
                {
                    return (null, new InitializeScanningDataResponse
                    {
                        Result = HandlerResponse.ResultType.Fatal,
                        Exception = new WorkflowException($"Failed to process file, missing workflow prerequisite: {workflowId}", MissingPrerequisite.Workflow)
                    });
                }

                return (workflowDto, new InitializeScanningDataResponse());
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // The exception filter lets OperationCanceledException pass through; every other
                // exception is wrapped with MissingPrerequisite.Workflow.
                return (null, new InitializeScanningDataResponse()
                {
                    Result = HandlerResponse.ResultType.Error,
                    Exception = new WorkflowException("An error occurred while retrieving workflow", ex, MissingPrerequisite.Workflow)
                });
            }
        }

        /// <summary>
        /// Same pattern as GetWorkflow: (null, Fatal) for a missing record, (null, Error) for a
        /// thrown non-cancellation exception.
        /// </summary>
        private async Task<(NewStorage?, InitializeScanningDataResponse)> GetStorage(string storageId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var storage = await storageCachedProvider.GetById(storageId, cancellationToken);
                if (storage is null)
                {
                    return (null, new InitializeScanningDataResponse
                    {
                        Result = HandlerResponse.ResultType.Fatal,
                        Exception = new StorageException($"Failed to process file, missing storage prerequisite: {storageId}", MissingPrerequisite.Storage)
                    });
                }

                return (storage, new InitializeScanningDataResponse());
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Wraps the lookup exception so callers can tell a storage fault (Error) from a
                // missing storage record (Fatal).
                return (null, new InitializeScanningDataResponse()
                {
                    Result = HandlerResponse.ResultType.Error,
                    Exception = new StorageException("An error occurred while retrieving storage", ex, MissingPrerequisite.Storage)
                });
            }
        }
    }
}
