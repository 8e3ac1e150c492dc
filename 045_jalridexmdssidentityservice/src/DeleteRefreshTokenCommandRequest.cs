/*
 * QueryToCall names the delete strategy. Input carries its id or encrypted value and may be null,
 * which most strategies reject.
 */
using MediatR;

namespace jalridex.mdss.identity.service;

using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteRefreshTokenCommandRequest : IRequest<DeleteRefreshTokenCommandResponse>
{
    internal string? Input { get; init; }
    internal required DeleteRefreshTokenQueryType QueryToCall { get; init; }
}
