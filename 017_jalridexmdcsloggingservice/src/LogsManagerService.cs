/*
 * Wraps the log repository for the event handlers: paged and filtered reads, counts, and deletion
 * of logs older than a date. Every repository exception is rewrapped as LogOperationException so
 * the handlers can turn it into a Failed response. Deletion also drops emptied old partitions
 * through the lock-guarded cleanup service.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;
using System.Collections.Generic;

namespace jalridex.mdcs.logging.service;

internal sealed class LogsManagerService : ILogsManagerService
{
    private ISerilogLogRepository _logRepository;
    private ILogPartitionCleanupService _logPartitionCleanupService;

    public LogsManagerService(
        ISerilogLogRepository logRepository,
        ILogPartitionCleanupService logPartitionCleanupService) {
        _logRepository = logRepository;
        _logPartitionCleanupService = logPartitionCleanupService;
    }
    public async Task<IEnumerable<SerilogLog>> GetLogs(int startIndex, int count, AuditLogFilter auditLogFilter, CancellationToken cancellationToken = default) {
        cancellationToken.ThrowIfCancellationRequested();
        try {
            return await _logRepository.GetAllPagedFilteredAndDescending(startIndex, count, auditLogFilter, cancellationToken);
        }
        catch (Exception exception) {
            // The cancellation check above sits outside the try and is not wrapped. An
            // OperationCanceledException from the repository, however, is caught here and
            // rewrapped like any other error.
            throw new LogOperationException(exception.Message, exception);
        }
    }

    public async Task<long> GetTotalCount(AuditLogFilter auditLogFilter, CancellationToken cancellationToken = default) {
        cancellationToken.ThrowIfCancellationRequested();
        try {
            return await _logRepository.GetTotalCount(auditLogFilter, cancellationToken);
        }
        catch (Exception exception) {
            throw new LogOperationException(exception.Message, exception);
        }
    }

    public async Task<long> DeleteOlderLogs(DateTime olderDate, CancellationToken cancellationToken = default) {
        cancellationToken.ThrowIfCancellationRequested();
        try {
            var result = await _logRepository.PaginatedDeleteOlderThanDate(olderDate, cancellationToken);
            // Runs only after the row deletion finishes, with the same cutoff date. If the
            // partition drop fails, the rows already deleted stay deleted, but the caller gets an
            // exception instead of the count.
            await _logPartitionCleanupService.DropEmptyOldPartitions(olderDate, cancellationToken);

            return result;
        }
        catch (Exception exception) {
            throw new LogOperationException(exception.Message, exception);
        }
    }
}
