/*
 * Bus request carrying the user Id and the tour type to finalize for that user.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class FinalizeUserTourRpcEvent : EventBusInternalMessage
{
    public required string UserId { get; init; }
    public required UserTourType TourType { get; init; }
}
