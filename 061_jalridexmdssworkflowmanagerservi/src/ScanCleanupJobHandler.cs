/*
 * Runs a scheduled scan cleanup job. The shared cleanup helper wraps the work. Its delegate
 * deserializes the job payload and calls RunCleanup inside a service scope for the job's tenant.
 * RunCleanup deletes the scan's files in pages of 1000, then deletes the scan's daily stats,
 * either all of them or only those up to the retention date. When a retention date is given, it
 * also deletes old object identity actions and schedules a file partition cleanup job. It then
 * schedules an object identity cleanup job in every case.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using Serilog.Events;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanCleanupJobHandler : IScanCleanupJobHandler
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IEventBusService _eventBusService;
    private readonly IActiveJobTracker _activeJobTracker;

    public ScanCleanupJobHandler(IServiceScopeFactory scopeFactory, IEventBusService eventBusService, IActiveJobTracker activeJobTracker)
    {
        _scopeFactory = scopeFactory;
        _eventBusService = eventBusService;
        _activeJobTracker = activeJobTracker;
    }
    
    public Task Handle(ExecuteScheduledJobEvent message, CancellationToken cancellationToken) =>
        CleanupJobsHelper.RunScheduledCleanupJob(
            message,
            _eventBusService,
            _activeJobTracker,
            "Scan",
            async ct =>
            {
                // A null deserialization result throws here, so RunCleanup never receives a null
                // payload.
                var payload = JsonParser<ScanCleanupJobPayload>.Deserialize(message.Payload)
                              ?? throw new InvalidOperationException(
                                  $"Failed to deserialize {nameof(ScanCleanupJobPayload)} for job {message.JobId}");

                return await RunCleanup(message.JobId, payload, message.TenantId, ct);
            },
            cancellationToken);

    private async Task<bool> RunCleanup(string jobId, ScanCleanupJobPayload payload, string tenantId,
        CancellationToken cancellationToken)
    {
        // The scope is disposed when RunCleanup returns, so every repository and service resolved
        // from it is used only within this call.
        using var scope = _scopeFactory.CreateScopeForTenant(tenantId);
        var eventBusTenantProvider = scope.ServiceProvider.GetRequiredService<IEventBusTenantProvider>();
        var fileRepository = scope.ServiceProvider.GetRequiredService<IFileRepository>();
        var dailyScanStatsRepository = scope.ServiceProvider.GetRequiredService<IDailyScanStatsRepository>();
        var objectIdentitiesCleanupService = scope.ServiceProvider.GetRequiredService<IObjectIdentitiesCleanupService>();
        
        await DeleteFilesBatch(fileRepository, payload, cancellationToken);

        // With no retention date, or with ForceDelete, every stats row for the scan goes.
        // Otherwise the comparison is inclusive: a row dated exactly at RetentionDateTime is also
        // deleted.
        if (!payload.RetentionDateTime.HasValue || payload.ForceDelete)
        {
            await dailyScanStatsRepository.Delete(o => o.ScanId == payload.ScanId, cancellationToken: cancellationToken);
        }
        else
        {
            await dailyScanStatsRepository.Delete(o => o.ScanId == payload.ScanId && o.Date <= payload.RetentionDateTime,
                cancellationToken: cancellationToken);
        }
        
        // ForceDelete does not affect this branch. With ForceDelete true and a retention date set,
        // the identity actions and the partition job still use that date.
        if (payload.RetentionDateTime.HasValue)
        {
            await objectIdentitiesCleanupService.DeleteOldObjectIdentityActions(payload.RetentionDateTime.GetValueOrDefault(), cancellationToken);
            var filePartitionCleanupJobPayload = new FilePartitionCleanupJobPayload
            {
                RetentionDateTime = payload.RetentionDateTime.Value,
            };
            await CleanupJobsHelper.ScheduleFilePartitionCleanupJob(_eventBusService, eventBusTenantProvider,
                filePartitionCleanupJobPayload, payload.ScanId, cancellationToken);
        }
        // Scheduled whether or not a retention date was given.
        await CleanupJobsHelper.ScheduleObjectIdentityCleanupJob(_eventBusService, eventBusTenantProvider, 
            new ObjectIdentityCleanupJobPayload(), payload.ScanId, cancellationToken);
        
        Serilog.Log.Debug("Scan cleanup job {JobId} finished all cleanup steps for scan {ScanId} (type: {ScanType})",
            jobId, payload.ScanId, payload.ScanType);

        // There is no false path. Any failing step throws before this point instead.
        return true;
    }
    
    private static async Task DeleteFilesBatch(IFileRepository fileRepository, ScanCleanupJobPayload payload,
        CancellationToken cancellationToken)
    {
        // ForceDelete clears the date bound, so the filter below matches every file of the scan.
        var olderThan = payload.ForceDelete ? null : payload.RetentionDateTime;

        // The bound is inclusive. A file whose DiscoveryStarted equals the retention moment is
        // deleted.
        System.Linq.Expressions.Expression<Func<jalridex.mdss.database.common.File, bool>> filter = olderThan is null
            ? o => o.ScanId == payload.ScanId
            : o => o.ScanId == payload.ScanId && o.DiscoveryStarted <= olderThan; // file scan date 

        // Deletes in pages of 1000 rows, and the whole run is timed and logged at Debug level.
        await TimeMeasure.Measure(
            new TemplateLog("File batch delete for scan {ScanId}", payload.ScanId),
            () => fileRepository.DeletePaginated(filter, payload.ScanId, 1000, cancellationToken),
            LogEventLevel.Debug);
    }
}
