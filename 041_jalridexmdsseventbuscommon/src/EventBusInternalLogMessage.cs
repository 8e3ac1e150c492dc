/*
 * Gives logged event bus messages a required UserInfo holding the acting user's id and name, on
 * top of the base message's id, creation time, priority and tenant.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace jalridex.mdss.eventbus.common;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public abstract class EventBusInternalLogMessage : EventBusInternalMessage
{
    public required UserInfo UserInfo { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class UserInfo
{
    public required string UserId { get; set; }
    public required string UserName { get; set; }
}
