/*
 * Holds the inputs a discovery run needs for one scan: the storage, account, scan, workflow and
 * scan workflow snapshot. All five are set once in the constructor and are read-only afterwards.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

public sealed class DiscoveryData
{
    /// <summary>
    /// Each argument is checked for null, so a built instance never has a null member. A null
    /// argument throws ArgumentNullException naming that parameter.
    /// </summary>
    public DiscoveryData(NewStorage storage, AccountDto account, ScanDto scan, WorkflowDto workflow, ScanWorkflowSnapshotDto scanWorkflowSnapshotDto)
    {
        Storage = storage ?? throw new ArgumentNullException(nameof(storage));
        Account = account ?? throw new ArgumentNullException(nameof(account));
        Scan = scan ?? throw new ArgumentNullException(nameof(scan));
        Workflow = workflow ?? throw new ArgumentNullException(nameof(workflow));
        ScanWorkflowSnapshotDto = scanWorkflowSnapshotDto ?? throw new ArgumentNullException(nameof(scanWorkflowSnapshotDto));
    }

    public AccountDto Account { get; }

    public NewStorage Storage { get; }

    public ScanDto Scan { get; }

    public WorkflowDto Workflow { get; }

    public ScanWorkflowSnapshotDto ScanWorkflowSnapshotDto { get; }
}
