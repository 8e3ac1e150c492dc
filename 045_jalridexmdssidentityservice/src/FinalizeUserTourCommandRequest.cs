/*
 * Command carrying the user id and the tour type to upsert. Both must be set at initialization and
 * cannot change afterwards.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using MediatR;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class FinalizeUserTourCommandRequest
    : IRequest<FinalizeUserTourCommandResponse>
{
    public required string UserId { get; init; }

    public required UserTourType TourType { get; init; }
}
