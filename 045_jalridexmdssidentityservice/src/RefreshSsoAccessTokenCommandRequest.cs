/*
 * Carries the caller's current JWT and its refresh token to the SSO refresh handler; both values
 * are required when the request is created.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using MediatR;


namespace jalridex.mdss.identity.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class RefreshSsoAccessTokenCommandRequest : IRequest<RefreshSsoAccessTokenCommandResponse>, IBlockDuringReEncryption
{
    public required string AccessToken { get; init; }
    public required string RefreshToken { get; init; }
}
