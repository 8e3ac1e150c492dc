/*
 * Turns a license action and its acting user into a LicenseLog and publishes it through the event
 * bus access inherited from LogService.
 */
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.models;
using System;
using System.Threading.Tasks;

using static jalridex.mdcs.models.LicenseLog;

namespace jalridex.mdcs.logging.client
{
    public sealed class LicenseLogService : LogService, ILicenseLogService
    {
        public LicenseLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider) 
            : base(eventBusFactory, eventBusTenantProvider)
        {
        }

        public async Task LogLicenseStatus(LicenseAction action, User user, CancellationToken cancellationToken = default)
        {
            // Severity is fixed at Info whatever the action, so callers cannot log a license
            // failure as an error.
            LicenseLog licenseLogInfo = CreateLog(action, user, AuditLogLevel.Info);
            await PublishAddLogEvent(licenseLogInfo, cancellationToken).ConfigureAwait(false);
        }
    }
}
