/*
 * Result of a user query. Only the field for the requested query kind is filled, and User is null
 * when no user matches.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetUserQueryResponse
    : HandlerResponse
{
    internal User? User { get; init; }

    internal bool IsOnlyLocalAdmin { get; init; }

    internal bool IsAnyUserInDb { get; init; }
}
