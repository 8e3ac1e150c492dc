/*
 * Bus request to set a new password, carrying the new password, its confirmation and the secure
 * token; all three must be set when the object is created.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdatePasswordRpcEvent: EventBusInternalMessage
{
    public required string NewPassword { get; set; } = null!;
    public required string NewPasswordConfirmation { get; set; } = null!;
    public required string SecureToken { get; set; } = null!;
}
