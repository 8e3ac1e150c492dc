/*
 * Query message holding the lookup input and the kind of query to run. The input is still required
 * for IsAnyUserInDb, though that query ignores it.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetUserQueryRequest
    : IRequest<GetUserQueryResponse>
{
    internal required string Input { get; init; }

    internal required QueryToCall QueryToCall { get; init; }
}
