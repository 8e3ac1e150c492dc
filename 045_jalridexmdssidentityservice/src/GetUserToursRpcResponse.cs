/*
 * Reply to a get-tours request, with the same shape as the finalize reply: a nullable user Id and
 * a nullable list of tour DTOs.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class GetUserToursRpcResponse : RpcResponse
{
    public string? UserId { get; set; }
    public IEnumerable<UserTourDto>? UserTours { get; init; }
}
