/*
 * Mediator command that carries the plaintext API key to authenticate; it also implements
 * IBlockDuringReEncryption.
 */
using MediatR;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AuthenticateApiKeyCommandRequest : IRequest<AuthenticateApiKeyCommandResponse>,IBlockDuringReEncryption
{
    /// <summary>
    /// A blank value is accepted here but rejected by the handler before any lookup.
    /// </summary>
    public required string ApiKey { get; init; }
}
