/*
 * Carries the response of an add-core-pool command as the data for its audit entry.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.api.gateway;

[ExcludeFromCodeCoverage]
public sealed class AddCorePoolAuditNotification : AuditNotificationBase
{
    internal AddCorePoolCommandResponse AuditData { get; init; }
}
