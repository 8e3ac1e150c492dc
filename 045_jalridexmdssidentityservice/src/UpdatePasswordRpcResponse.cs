/*
 * Reply to a password update, holding the affected user as a DTO, or null.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class UpdatePasswordRpcResponse : RpcResponse
{
    public UserDto? User { get; init; }
}
