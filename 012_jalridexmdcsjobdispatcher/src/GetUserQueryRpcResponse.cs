/*
 * User query reply with an optional UserDto and two flags about local admins and stored users;
 * both flags are false when left unset.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class GetUserQueryRpcResponse : RpcResponse
{
    public UserDto? User { get; init; }
    public bool IsOnlyLocalAdmin { get; init; }
    public bool IsAnyUserInDb { get; init; }
}
