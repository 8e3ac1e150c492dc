/*
 * Logs one retention configuration update as up to three separate entries: audit retention days,
 * report retention on or off, and report retention days. On Success, each entry is written at Info
 * level only when its new value differs from the initial one. On any other result, all three are
 * written at Error level with the requested new values, whether they changed or not.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using static jalridex.mdss.core.infrastructure.DataRetentionLog;
using AuditLogLevel = jalridex.mdss.core.infrastructure.AuditLogLevel;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class DataRetentionAuditor : AuditorBase, IDataRetentionAuditor
    {
        private readonly IDataRetentionLogService _dataRetentionLogService;

        public DataRetentionAuditor(IDataRetentionLogService dataRetentionLogService, User currentUser)
        : base(currentUser)
        {
            _dataRetentionLogService = dataRetentionLogService ?? throw new ArgumentNullException(nameof(dataRetentionLogService));
        }

        public async Task LogDataRetention(UpdateRetentionConfigDto result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

        // All three tasks start before any is awaited, so they run at the same time and their
        // write order is not fixed. If one throws, the others still run, and awaiting WhenAll
        // rethrows the first exception.
        await Task.WhenAll(new[] { LogAuditRetentionDaysChange(result, cancellationToken),
            LogReportRetentionEnableDisable(result, cancellationToken),
            LogReportsRetentionDaysChange(result, cancellationToken)})
            .ConfigureAwait(false);
        }

        private async Task LogAuditRetentionDaysChange(UpdateRetentionConfigDto configDto, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // NewRetentionConfig is read without a null check in both branches, so it must be set
            // even when the update failed.
            var retentionDays = configDto.NewRetentionConfig;
            if (configDto.Result == UpdateRetentionConfigDto.ResultType.Success)
            {
                // Example: initial 30, new 30 gives no entry; initial 30, new 60 gives an Info
                // entry with 60. If InitialRetentionConfig is null, the comparison is against
                // null, so a new value is treated as a change.
                if (retentionDays.RetentionAuditDays != configDto.InitialRetentionConfig?.RetentionAuditDays)
                {
                    await _dataRetentionLogService
                        .LogChangeInDays(CurrentUser.ToLogDto(), retentionDays.RetentionAuditDays, DataRetentionAction.ChangeAuditRetentionDays,AuditLogLevel.Info, cancellationToken)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                // On failure, the value logged is the one that was requested, not the one still in
                // force.
                await _dataRetentionLogService
                    .LogChangeInDays(CurrentUser.ToLogDto(), retentionDays.RetentionAuditDays, DataRetentionAction.ChangeAuditRetentionDays, AuditLogLevel.Error, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        private async Task LogReportRetentionEnableDisable(UpdateRetentionConfigDto configDto, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var retentionDays = configDto.NewRetentionConfig;
            if (configDto.Result == UpdateRetentionConfigDto.ResultType.Success)
            {
                // The ?. covers only InitialRetentionConfig, so ReportRetentionConfiguration must
                // be non-null on the new config, and on the initial config whenever one exists.
                if (retentionDays.ReportRetentionConfiguration.IsEnabled != configDto.InitialRetentionConfig?.ReportRetentionConfiguration.IsEnabled)
                {
                    await _dataRetentionLogService
                        .LogEnableDisable(CurrentUser.ToLogDto(), retentionDays.ReportRetentionConfiguration.IsEnabled, AuditLogLevel.Info, cancellationToken)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                // Logs the requested enabled flag at Error level, even if it matches the initial
                // one.
                await _dataRetentionLogService
                    .LogEnableDisable(CurrentUser.ToLogDto(), retentionDays.ReportRetentionConfiguration.IsEnabled, AuditLogLevel.Error, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        private async Task LogReportsRetentionDaysChange(UpdateRetentionConfigDto configDto, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var retentionDays = configDto.NewRetentionConfig;

            if (configDto.Result == UpdateRetentionConfigDto.ResultType.Success)
            {
                // Uses the same LogChangeInDays call as audit days; only the
                // ChangeReportRetentionDays action tells the two apart in the log.
                if (retentionDays.ReportRetentionConfiguration.RetentionDays != configDto.InitialRetentionConfig?.ReportRetentionConfiguration.RetentionDays)
                {
                    await _dataRetentionLogService
                        .LogChangeInDays(CurrentUser.ToLogDto(), retentionDays.ReportRetentionConfiguration.RetentionDays, DataRetentionAction.ChangeReportRetentionDays, AuditLogLevel.Info, cancellationToken)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                await _dataRetentionLogService
                    .LogChangeInDays(CurrentUser.ToLogDto(), retentionDays.ReportRetentionConfiguration.RetentionDays, DataRetentionAction.ChangeReportRetentionDays,AuditLogLevel.Error, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
