/*
 * Reply to a user import, carrying the new local user Id and the set of valid imported user Ids;
 * both default to null.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class ImportUsersRpcResponse : RpcResponse
{
    public string? NewLocalUserId { get; init; } = null;

    public HashSet<string>? ValidImportedUserIds { get; init; } = null;
}
