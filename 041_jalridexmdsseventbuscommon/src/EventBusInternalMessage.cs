using jalridex.mdcs.common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace jalridex.mdss.eventbus.common;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public abstract class EventBusInternalMessage
{
    /// <summary>
    /// A fresh Id and creation time are generated each time an instance is constructed. Id is
    /// included in serialization so it is kept across a round trip.
    /// </summary>
    [JsonInclude, Newtonsoft.Json.JsonProperty] public Guid Id { get; private set; } = Guid.NewGuid();
    [JsonInclude] public DateTime Created { get; } = DateTime.UtcNow;
    [JsonInclude] public MessagePriority MessagePriority { get; set; }
    /// <summary>
    /// Required at construction, although the tenant provider can yield null for it.
    /// </summary>
    public required string TenantId { get; set; }
}
