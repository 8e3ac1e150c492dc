/*
 * Tours for the queried user. This stays null when the handler returns its error response.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetUserToursQueryResponse
    : HandlerResponse
{
    internal IEnumerable<UserTour>? UserTours { get; init; }
}
