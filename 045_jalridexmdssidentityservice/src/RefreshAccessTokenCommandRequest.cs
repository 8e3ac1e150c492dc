/*
 * MediatR request carrying the current access token and refresh token to
 * RefreshAccessTokenCommandHandler; both must be set at initialization.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class RefreshAccessTokenCommandRequest : IRequest<RefreshAccessTokenCommandResponse>, IBlockDuringReEncryption
{
    public required string AccessToken { get; init; }
    public required string RefreshToken { get; init; }
}
