/*
 * Loads every record a discovery run needs for one scan and returns them together as a
 * DiscoveryData. The lookups go through cached providers as a chain. The scan supplies the storage
 * id and the workflow id, and the storage supplies the account id. The workflow snapshot for the
 * scan is read last. When any link is missing, a MissingDbRecordException is thrown, caught,
 * logged as an error and turned into a null result, so callers must treat null as "cannot
 * discover". Other exceptions propagate unchanged.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdss.discovery.service;

internal sealed class DiscoveryDataProvider : IDiscoveryDataProvider
{
    private readonly IReadCachedProvider<WorkflowDto> _workflowCachedProvider;
    private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
    private readonly IReadCachedProvider<AccountDto> _accountCachedProvider;
    private readonly IReadCachedProvider<ScanDto> _scanCachedProvider;
    private readonly IScanWorkflowSnapshotCachedProvider _scanWorkflowSnapshotCachedProvider;
    private readonly ITraceService _traceService;

    public DiscoveryDataProvider(
        IReadCachedProvider<WorkflowDto> workflowCachedProvider,
        IReadCachedProvider<NewStorage> storageCachedProvider,
        IReadCachedProvider<AccountDto> accountCachedProvider,
        IReadCachedProvider<ScanDto> scanCachedProvider,
        IScanWorkflowSnapshotCachedProvider scanWorkflowSnapshotCachedProvider,
        ITraceService traceService)
    {
        // A null provider fails construction immediately instead of failing later in
        // GetDiscoveryData.
        _workflowCachedProvider = workflowCachedProvider ?? throw new ArgumentNullException(nameof(workflowCachedProvider));
        _storageCachedProvider = storageCachedProvider ?? throw new ArgumentNullException(nameof(storageCachedProvider));
        _accountCachedProvider = accountCachedProvider ?? throw new ArgumentNullException(nameof(accountCachedProvider));
        _scanCachedProvider = scanCachedProvider ?? throw new ArgumentNullException(nameof(scanCachedProvider));
        _scanWorkflowSnapshotCachedProvider = scanWorkflowSnapshotCachedProvider ?? throw new ArgumentNullException(nameof(scanWorkflowSnapshotCachedProvider));
        _traceService = traceService;
    }

    public async Task<DiscoveryData?> GetDiscoveryData(string scanId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan(nameof(GetDiscoveryData));

        try
        {
            // The order is fixed because each lookup needs an id taken from the record before it:
            // scan, then storage, then account.
            var scan = await _scanCachedProvider.GetById(scanId, cancellationToken)
                       ?? throw new MissingDbRecordException($"Scan {scanId} does not exist anymore");
            var storage = await _storageCachedProvider.GetById(scan.StorageId, cancellationToken)
                          ?? throw new MissingDbRecordException($"Storage {scan.StorageId} does not exist anymore");
            var account = await _accountCachedProvider.GetById(storage.AccountId, cancellationToken)
                          ?? throw new MissingDbRecordException($"Account {storage.AccountId} does not exist anymore");
            // A scan with no WorkflowId throws before any lookup is made, with a different message
            // than a workflow id that resolves to nothing.
            var workflow = await _workflowCachedProvider.GetById(
                               scan.WorkflowId ?? throw new MissingDbRecordException($"WorkflowId is null for scan {scan.Id}"),
                               cancellationToken)
                           ?? throw new MissingDbRecordException($"Workflow {scan.WorkflowId} does not exist anymore");

            // Takes the last snapshot in the order the provider returns them; for example, with
            // three snapshots the third is used. A null collection and an empty one both end in
            // the exception.
            var workflowSnapshot = (await _scanWorkflowSnapshotCachedProvider.GetByScanId(scan.Id, cancellationToken))
                               ?.LastOrDefault()
                          ?? throw new MissingDbRecordException($"No scan workflow snapshots found for scan {scan.Id}");

            return new DiscoveryData(storage, account, scan, workflow, workflowSnapshot);
        }
        catch (MissingDbRecordException ex)
        {
            // Only missing-record failures are swallowed; the span is still disposed when the
            // method returns.
            Log.Error(ex, "Discovery failed because db record is missing: {ExceptionMessage}", ex.Message);
        }

        // Reached only after a MissingDbRecordException has been caught and logged.
        return null;
    }
}
