/*
 * Event-bus request to test a collection of storages that share one account and protocol; all
 * three properties are required, and StoragesHelper sends it with a single storage.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class TestStoragesEvent : EventBusInternalMessage
{
    public required IEnumerable<NewStorage> StoragesMessage { get; set; }

    public required ProtocolType ProtocolType { get; set; }

    public required AccountMessage AccountMessage { get; set; }
}
