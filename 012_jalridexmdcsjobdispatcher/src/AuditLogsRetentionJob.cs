/*
 * Periodically asks another service over the event bus to delete audit logs older than a
 * configured number of days for the current tenant. DoJob times the run and hands off to Execute.
 * Execute reads the stored retention setting, turns it into a UTC cutoff date and publishes one
 * cleanup RPC. It then logs the reply message at a level chosen by the result type.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class AuditLogsRetentionJob : MultiTenantJob, IAuditLogsRetentionJob
{
    private readonly IEventBusService _eventBusService;
    private readonly IRetentionConfigRepository _retentionConfigRepository;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public AuditLogsRetentionJob(IEventBusService eventBusService,
        IRetentionConfigRepository retentionConfigRepository,
        IMediator mediator,
        ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider) : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _retentionConfigRepository = retentionConfigRepository;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// Six-hour interval reported to the base job class through this override.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.FromHours(6);
    protected override string JobName => nameof(AuditLogsRetentionJob);
    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (TimeMeasure.Start(GetJobTemplateLog()))
        {
            await Execute(cancellationToken);
        }
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        // Only the first stored config is read; when none exists the run logs an error and ends
        // without publishing anything.
        var retentionConfig = await _retentionConfigRepository.GetFirst(cancellationToken);
        if (retentionConfig == null)
        {
            Log.Error("Retention config missing from the database.");
            return;
        }

        // The cutoff is the current UTC time minus the retention days; with RetentionAuditDays of
        // 90, a run at noon UTC asks for entries older than noon UTC ninety days earlier.
        var deleteOlderThanDate = DateTime.UtcNow.Subtract(TimeSpan.FromDays(retentionConfig.RetentionAuditDays));

        var cleanupResult = await _eventBusService.PublishCleanupLogsRpcEvent(new CleanupLogsRpcEvent
        {
            DeleteOlderThanDate = deleteOlderThanDate,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        // Error and NotFound replies are logged as errors and Success replies as information; any
        // other result type, or a blank message, logs nothing.
        if (cleanupResult.Result is RpcResponse.ResultType.Error or RpcResponse.ResultType.NotFound &&
            !string.IsNullOrWhiteSpace(cleanupResult.ResponseMessage))
        {
            Log.Error(cleanupResult.ResponseMessage);
        }

        if (cleanupResult.Result == RpcResponse.ResultType.Success &&
            !string.IsNullOrWhiteSpace(cleanupResult.ResponseMessage))
        {
            Log.Information(cleanupResult.ResponseMessage);
        }
    }
}
