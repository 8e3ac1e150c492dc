/*
 * Request for one workflow, narrowed by a filter of two optional flags.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class SingleWorkflowFilter
{
    /// <summary>
    /// Both flags are nullable, so an unset flag differs from false.
    /// </summary>
    public bool? ShouldGetDefault { get; set; }
    public bool? ShouldGetFirst { get; set; }
}

[Serializable]
public sealed class GetSingleWorkflowEvent : EventBusInternalMessage
{
    public required SingleWorkflowFilter SingleWorkflowFilter { get; set; }
}
