/*
 * Bus request naming the user whose tours are to be read.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class GetUserToursRpcEvent : EventBusInternalMessage
{
    public required string UserId { get; set; }
}
