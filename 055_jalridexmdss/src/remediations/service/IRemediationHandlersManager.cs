/*
 * Schedules the next remediation handler for a scanned file; the result is nullable, so callers
 * must handle getting no handler back.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

internal interface IRemediationHandlersManager
{
    Task<NextObjectScannedRemediationHandler?> ScheduleNextRemediationHandler(
        FileDto file,
        AccountDto accountDto,
        NewStorage storage,
        WorkflowDto workflowDto,
        ScanDto scan,
        string scanInstanceId,
        CancellationToken cancellationToken = default);
}
