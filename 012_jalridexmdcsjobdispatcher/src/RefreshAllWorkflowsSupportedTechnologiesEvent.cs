/*
 * Serializable event with no members, excluded from code coverage, so the event's type is the
 * whole message.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class RefreshAllWorkflowsSupportedTechnologiesEvent : EventBusInternalMessage
{
}
