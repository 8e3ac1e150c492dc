using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Event broadcast by executor to notify the scheduler about which jobs are still being executed.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ExecutorHeartbeatEvent : EventBusInternalMessage
{
    /// <summary>
    /// An init-only property, so the list is fixed once the event is built.
    /// </summary>
    public required IEnumerable<string> ActiveJobIds { get; init; }
}
