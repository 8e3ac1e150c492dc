/*
 * Query message carrying the id of the user whose tours are loaded.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetUserToursQueryRequest
    : IRequest<GetUserToursQueryResponse>
{
    internal required string UserId { get; init; }
}
