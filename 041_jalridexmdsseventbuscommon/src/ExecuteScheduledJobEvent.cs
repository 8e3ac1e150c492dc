/*
 * Message that hands a scheduled job's id, name and payload to the executor service for one run of
 * the job.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.eventbus.common;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ExecuteScheduledJobEvent : EventBusInternalMessage
{
    public required string JobId { get; set; }

    public required string JobName { get; set; }

    public required string Payload { get; set; }
}
