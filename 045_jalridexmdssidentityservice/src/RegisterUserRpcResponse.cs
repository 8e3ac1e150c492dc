/*
 * Reply to a user registration; RegisteredUser stays null unless the handler sets it.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class RegisterUserRpcResponse : RpcResponse
{
    public UserDto? RegisteredUser { get; set; } = null;
}
