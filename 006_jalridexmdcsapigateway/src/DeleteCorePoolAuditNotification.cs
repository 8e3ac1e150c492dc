/*
 * Carries the response of a delete-core-pool command as the data for its audit entry.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.api.gateway;

[ExcludeFromCodeCoverage]
public sealed class DeleteCorePoolAuditNotification : AuditNotificationBase
{
    internal DeleteCorePoolCommandResponse AuditData { get; init; }
}
