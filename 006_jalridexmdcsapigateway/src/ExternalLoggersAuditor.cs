/*
 * Logs add, update, delete and status changes of external loggers. It maps the response result and
 * the operation type to log enums and sends one entry with a text description of the logger and
 * its enabled flag. A result or operation with no mapping throws ArgumentOutOfRangeException
 * before anything is logged.
 */
using jalridex.mdcs.eventbus;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class ExternalLoggersAuditor : AuditorBase, IExternalLoggersAuditor
{
    private readonly IExternalLoggersLogService _externalLoggersLogService;

    internal ExternalLoggersAuditor(IExternalLoggersLogService externalLoggersLogService, User currentUser)
        : base(currentUser)
    {
        _externalLoggersLogService = externalLoggersLogService ?? throw new ArgumentNullException(nameof(externalLoggersLogService));
    }

    public async Task LogExternalLoggerModified(ModifyExternalLoggerCommandResponse response, ExternalLoggerOperationType operation, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // FailedSameConfiguration and FailedAlreadyEnabledDisabled both become
        // FailedAlreadyExists, so the log cannot tell these two apart.
        var result = response.Result switch
        {
            ModifyExternalLoggerCommandResponse.ResultType.Success => ModifyExternalLoggerLogResult.Success,
            ModifyExternalLoggerCommandResponse.ResultType.Failed => ModifyExternalLoggerLogResult.Failed,
            ModifyExternalLoggerCommandResponse.ResultType.FailedToTestConfiguration => ModifyExternalLoggerLogResult.FailedToTest,
            ModifyExternalLoggerCommandResponse.ResultType.FailedSameConfiguration => ModifyExternalLoggerLogResult.FailedAlreadyExists,
            ModifyExternalLoggerCommandResponse.ResultType.FailedAlreadyEnabledDisabled => ModifyExternalLoggerLogResult.FailedAlreadyExists,
            ModifyExternalLoggerCommandResponse.ResultType.FailedNotFound => ModifyExternalLoggerLogResult.FailedToNotFound,
            ModifyExternalLoggerCommandResponse.ResultType.FailedNumberOfIntegrationsExceeded => ModifyExternalLoggerLogResult.FailedNumberOfIntegrationsExceeded,
            _ => throw new ArgumentOutOfRangeException(nameof(response.Result)),
        };

        // An undefined operation value throws and also reports the bad value, because it is passed
        // as the actual value.
        var auditAction = operation switch
        {
            ExternalLoggerOperationType.Add => ExternalLoggerLogAction.Add,
            ExternalLoggerOperationType.Update => ExternalLoggerLogAction.Update,
            ExternalLoggerOperationType.Delete => ExternalLoggerLogAction.Delete,
            ExternalLoggerOperationType.UpdateStatus => ExternalLoggerLogAction.UpdateStatus,
            _ => throw new ArgumentOutOfRangeException(nameof(operation), operation, null)
        };

       // ExternalLogger must be non-null, because IsEnabled is read from it directly below; only
       // the details helper tolerates null.
       var externalLoggerConfigDto = response.ExternalLogger;

        // Add, update, delete and status all go through LogExternalLoggerAdded; the action
        // argument is what tells them apart.
        await _externalLoggersLogService.LogExternalLoggerAdded(GetExternalLoggerLogDetails(externalLoggerConfigDto), externalLoggerConfigDto.IsEnabled, CurrentUser.ToLogDto(), auditAction.ToLogEnum<mdss.core.infrastructure.ExternalLoggerLogAction>(), result.ToLogEnum<mdss.core.infrastructure.ModifyExternalLoggerLogResult>(), cancellationToken)
            .ConfigureAwait(false);
    }




    /// <summary>
    /// Returns text only for Syslog UDP loggers; any other type, or a null config, gives an empty
    /// string. Example: Id "a1", server "syslog1", port 514 gives "Syslog UDP (ID: a1, Address:
    /// syslog1, Port: 514)". A blank Id gives "Syslog UDP ( Address: syslog1, Port: 514)".
    /// </summary>
    private static string GetExternalLoggerLogDetails(ExternalLoggerConfigDto externalLoggerConfigDto)
    {
        if (externalLoggerConfigDto?.LoggerType != mdss.core.infrastructure.ExternalLoggerTypeDto.SyslogUdp)
        {
            return string.Empty;
        }
           // A direct cast: settings of another type throw InvalidCastException, while null
           // settings pass and print an empty address and port.
           var syslogUdpConnectionSettingsDto = (SyslogUdpConnectionSettingsDto)externalLoggerConfigDto.ConnectionSettings;
            var idPostfix = string.IsNullOrWhiteSpace(externalLoggerConfigDto.Id) ? string.Empty : $"ID: {externalLoggerConfigDto.Id},";

    return $"Syslog UDP ({idPostfix} Address: {syslogUdpConnectionSettingsDto?.ServerAddress}, Port: {syslogUdpConnectionSettingsDto?.Port})";
    }
}
