using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Reads and cleans up the audit log; failures come out as LogOperationException.
/// </summary>
public interface ILogsManagerService
{
    Task<IEnumerable<SerilogLog>> GetLogs(int startIndex, int count, AuditLogFilter auditLogFilter, CancellationToken cancellationToken = default);

    Task<long> GetTotalCount(AuditLogFilter auditLogFilter, CancellationToken cancellationToken = default);

    Task<long> DeleteOlderLogs(DateTime olderDate, CancellationToken cancellationToken = default);
}
