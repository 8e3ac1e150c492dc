/*
 * Carries everything a remediation completion handler needs: the file, its storage, scan, workflow
 * and account, plus an optional scan instance id. The constructor rejects null for each argument
 * except the scan instance id, so handlers can read the five other properties without checking
 * them.
 */
using MediatR;

using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

internal sealed class RemediationCompletedNotification : INotification
{
    public RemediationCompletedNotification(
        FileDto file,
        NewStorage storage,
        ScanDto scan,
        WorkflowDto workflowDto,
        AccountDto accountDto,
        string? scanInstanceId)
    {
        Storage = storage ?? throw new ArgumentNullException(nameof(storage));
        Scan = scan ?? throw new ArgumentNullException(nameof(scan));
        File = file ?? throw new ArgumentNullException(nameof(file));
        WorkflowDto = workflowDto ?? throw new ArgumentNullException(nameof(workflowDto));
        Account = accountDto ?? throw new ArgumentNullException(nameof(accountDto));
        // Only this value may be null; it is kept as given and passed unchanged to the remediation
        // scheduler.
        ScanInstanceId = scanInstanceId;
    }

    public WorkflowDto WorkflowDto { get; }

    public NewStorage Storage { get; }

    public FileDto File { get; }

    public ScanDto Scan { get; }

    public AccountDto Account { get; }

    public string? ScanInstanceId { get; }
}
