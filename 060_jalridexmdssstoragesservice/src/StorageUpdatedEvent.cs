/*
 * Event-bus message announcing an updated storage; both the id and the NewStorage payload are
 * required when the event is created.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class StorageUpdatedEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }

    public required NewStorage Storage { get; set; }
}
