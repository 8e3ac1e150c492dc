/*
 * Carries the response of an update-core-pool command as the data for its audit entry.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.api.gateway;

[ExcludeFromCodeCoverage]
public sealed class UpdateCorePoolAuditNotification : AuditNotificationBase
{
    internal UpdateCorePoolCommandResponse AuditData { get; init; }
}
