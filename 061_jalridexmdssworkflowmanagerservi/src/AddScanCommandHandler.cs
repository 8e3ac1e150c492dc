/*
 * Creates a scan from a request. Execute resolves the storage and its owning account through read
 * caches, decrypts the account credentials and checks the workflow through a mediator query. It
 * then stores the scan and, for non-real-time scans with a workflow, requests a workflow snapshot.
 * Each failed step returns an error response with a message key rather than throwing. Handle
 * writes a scan log entry for every outcome Execute returns.
 */
using MediatR;
using jalridex.mdcs.common;
using Serilog;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal class AddScanCommandHandler : IRequestHandler<AddScanCommandRequest, AddScanCommandResponse>
{
    private readonly IScanRepository _scanRepository;
    private readonly IScanLogService _scanLogService;
    private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
    private readonly IReadCachedProvider<AccountDto> _accountDtoCachedProvider;
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IMediator _mediator;


    public AddScanCommandHandler(IScanRepository scanRepository, IMediator mediator, IScanLogService scanLogService,
        IReadCachedProvider<NewStorage> storageCachedProvider, IReadCachedProvider<AccountDto> accountDtoCachedProvider,
        IManagedAesFactory managedAesFactory)
    {
        // Every dependency is required, so a null one fails at construction with
        // ArgumentNullException rather than on first use.
        _scanRepository = scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _scanLogService = scanLogService ?? throw new ArgumentNullException(nameof(scanLogService));
        _storageCachedProvider = storageCachedProvider ?? throw new ArgumentNullException(nameof(storageCachedProvider));
        _accountDtoCachedProvider = accountDtoCachedProvider ?? throw new ArgumentNullException(nameof(accountDtoCachedProvider));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    public async Task<AddScanCommandResponse> Handle(AddScanCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The scan is converted before Execute, so the log call below still has a scan to record
        // when Execute returns early; its Id is later used to store, snapshot and delete.
        var scan = ScanConverter.Convert(request.Scan);
        var executeResponse = await Execute(request, scan, cancellationToken);
        // This runs for error responses too. Storage is set only on the snapshot success path, so
        // real-time scans, scans without a workflow and all failures are logged with a null
        // StorageDto.
        await _scanLogService.LogAction(scan, ScanLogAction.Add, executeResponse, request.UserInfo, executeResponse.Workflow, executeResponse.Storage is not null ? new StorageDto(executeResponse.Storage) : null, cancellationToken);
        return executeResponse;
    }


    private async Task<AddScanCommandResponse> Execute(AddScanCommandRequest request, Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var storage = await _storageCachedProvider.GetById(request.Scan.StorageId, cancellationToken);
        if (storage is null)
        {
            Log.Error("Failed to retrieve storage with ID {StorageId}", request.Scan.StorageId);
            return new AddScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ADD_SCAN_FAILED_INVALID_STORAGE_ID",
                ResponseMessage =
                    "We were unable to create the provided Scan because the provided Storage ID is invalid."
            };
        }
        // A missing account gets the generic failure key, while a missing storage above gets its
        // own invalid-storage key.
        var account = await _accountDtoCachedProvider.GetById(storage.AccountId, cancellationToken);
        if (account is null)
        {
            Log.Error("Failed to retrieve account with ID {AccountId}", storage.AccountId);
            return new AddScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ADD_SCAN_FAILED",
                ResponseMessage = "We were unable to create the provided Scan."
            };
        }
        // The decrypted credentials are written back onto the same account object that is later
        // handed to the snapshot command.
        var credentials = CredentialHelper.ProcessCredentials(account.Credentials, _managedAesFactory, CredentialAction.Decrypt);
        account.Credentials = credentials;
        var workflowResponse = await _mediator.Send(new GetSingleWorkflowQueryRequest
        {
            SingleWorkflowFilter = new SingleWorkflowFilter()
            {
                WorkflowId = request.Scan.WorkflowId
            }
        }, cancellationToken);

        // Any non-success from the workflow query becomes a ValidationError with this handler's
        // own key and message; the query's key is not passed on.
        if (workflowResponse.Result != HandlerResponse.ResultType.Success)
        {
            return new AddScanCommandResponse
            {
                Result = HandlerResponse.ResultType.ValidationError,
                ResponseMessage = "We were unable to create the provided Scan because the provided Workflow ID is invalid.",
                ResponseKey = "REST_API_MSG_ADD_SCAN_FAILED_INVALID_SCAN_CONFIGURATION_ID"
            };
        }

        // The scan is persisted before the snapshot, because the snapshot handler reads it back;
        // a failed snapshot below deletes it again.
        var result = await _scanRepository.Add(scan, cancellationToken);
        // When Add reports false nothing has been stored yet, so no cleanup is needed.
        if (!result)
        {
            return new AddScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "We were unable to create the provided Scan.",
                ResponseKey = "REST_API_MSG_ADD_SCAN_FAILED"
            };
        }

        // Real-time scans, and queries that succeed with no workflow, stop here: the scan stays
        // stored without a snapshot, and the response carries no Storage.
        if (workflowResponse.Workflow == null || scan.ScanType is ScanType.RealTime)
        {
            return new AddScanCommandResponse
            {
                ScanId = scan.Id,
                Workflow = workflowResponse.Workflow,
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }

        // Add workflow snapshot
        var snapshotResult = await _mediator.Send(new AddScanWorkflowSnapshotCommandRequest()
        {
            ScanId = scan.Id,
            WorkflowId = workflowResponse.Workflow.Id,
            ScanStartTime = scan.StartTime,
            Storage = storage,
            Account = account
        }, cancellationToken);

        // The snapshot handler's result, key and message are passed through unchanged, and the
        // stored scan is deleted again with any snapshot stored before the failure, so a failed
        // add leaves no scan behind.
        if (snapshotResult.Result != HandlerResponse.ResultType.Success)
        {
            // Snapshot cleanup is sent before the scan is deleted. Neither result is checked, so
            // the snapshot handler's failure is what gets returned.
            await _mediator.Send(new DeleteScanWorkflowSnapshotCommandRequest { ScanId = scan.Id, KeepLatest = false }, cancellationToken);
            await _scanRepository.Delete(scan.Id, cancellationToken);
            return new AddScanCommandResponse
            {
                Result = snapshotResult.Result,
                ResponseKey = snapshotResult.ResponseKey,
                ResponseMessage = snapshotResult.ResponseMessage
            };
        }

        // Only this path sets Storage, which Handle turns into the StorageDto it logs.
        return new AddScanCommandResponse
        {
            ScanId = scan.Id,
            Workflow = workflowResponse.Workflow,
            Storage = storage,
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }
}
