/*
 * Input is required and is read as a user id, an encrypted token string or a plain-text token,
 * depending on QueryToCall.
 */
using MediatR;

namespace jalridex.mdss.identity.service;

using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetRefreshTokenQueryRequest : IRequest<GetRefreshTokenQueryResponse>
{
    internal required string Input { get; init; }
    internal required RefreshTokensQueryType QueryToCall { get; init; }
}
