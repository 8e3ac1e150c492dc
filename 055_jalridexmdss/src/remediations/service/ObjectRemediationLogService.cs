/*
 * Builds object remediation audit log entries and publishes each one through the inherited
 * PublishAddLogEvent. The two LogAction overloads differ only in taking a whole remediation or a
 * single remediation action.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.remediations.service;
using jalridex.mdss.remediations;

namespace jalridex.mdss.remediations.service
{
    internal sealed class ObjectRemediationLogService : LogService, IObjectRemediationLogService
    {
        /// <summary>
        /// Hands both dependencies straight to the base class and keeps no state of its own.
        /// </summary>
        public ObjectRemediationLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider) : base(eventBusFactory, eventBusTenantProvider) { }

        public async Task LogAction(
            FileBaseDto file, NewStorage storage, ScanDto scan, AuditLogLevel logLevel, RemediationDto remediation, 
            string remediationMetadata = "", CancellationToken cancellationToken = default)
        {
            // CreateLog takes the remediation before the log level, the reverse of this method's
            // parameter order.
            await PublishAddLogEvent(ObjectRemediationLog.CreateLog(
                file, storage, scan, remediation, logLevel, remediationMetadata),
                cancellationToken);
        }

        /// <summary>
        /// Used when logging one remediation action rather than a whole remediation; the publish
        /// path and token handling are the same.
        /// </summary>
        public async Task LogAction(
            FileBaseDto file, NewStorage storage, ScanDto scan, AuditLogLevel logLevel, ObjectRemediationActionDto remediationAction,
            string remediationMetadata = "", CancellationToken cancellationToken = default)
        {
            await PublishAddLogEvent(ObjectRemediationLog.CreateLog(
                file, storage, scan, remediationAction, logLevel, remediationMetadata),
                cancellationToken);
        }
    }
}
