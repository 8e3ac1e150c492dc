/*
 * MediatR request asking AuthenticateJwtCommandHandler to authenticate a JWT and, when
 * ShouldExtendSession is set, to extend its refresh token.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class AuthenticateJwtCommandRequest : IRequest<AuthenticateJwtCommandResponse>, IBlockDuringReEncryption
{
    public required string JwtToken { get; init; }
    public bool ShouldExtendSession { get; init; }
}
