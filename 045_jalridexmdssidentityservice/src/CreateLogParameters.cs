/*
 * Mutable set of inputs for writing a user log entry: the action, the user info and the audit
 * level must be set when it is created, while the current user and the update details may be null.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Parameters")]
[Serializable]
internal sealed class CreateLogParameters
{
    public required UserLogAction Action { get; set; }
    public required UserInfo User { get; set; }
    public User? CurrentUser { get; set; }
    public required AuditLogLevel LogAuditLogLevel { get; set; }
    public UpdateUserDataParameters? UpdateUserDataParameters { get; set; }
    public UpdatedUserProperty? UpdatedUserProperty { get; set; }
}
