/*
 * Publishes one audit entry per SSO configuration call, built by SsoConfigurationLog.CreateLog
 * from the configuration, the user and the result, through the inherited PublishAddLogEvent.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.logging.client;

public sealed class SsoConfigurationLogService : LogService, ISsoConfigurationLogService
{
    public SsoConfigurationLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
       : base(eventBusFactory, eventBusTenantProvider)
    { }

    public async Task LogSsoConfiguration(SsoConfigDto ssoConfig, SsoConfigurationLog.SsoConfigurationLogResult result, UserDto user, CancellationToken cancellationToken = default)
    {
        // No audit level is passed here; the factory receives the result value instead.
        var log = SsoConfigurationLog.CreateLog(ssoConfig, user, result);
        await PublishAddLogEvent(log, cancellationToken);
    }
}
