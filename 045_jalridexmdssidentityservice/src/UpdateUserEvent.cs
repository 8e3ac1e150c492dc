/*
 * Bus request to update a user, carrying the current user Id, the update parameters, and the
 * update type from UpdateUserPipelineRequest.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateUserEvent : EventBusInternalMessage
{
    public required string CurrentUserId { get; set; }
    public required UpdateUserParameters UpdateParameters { get; set; }
    public required UpdateUserPipelineRequest.UpdateType UpdateType { get; set; }
}
