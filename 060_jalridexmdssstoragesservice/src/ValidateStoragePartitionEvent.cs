/*
 * Event-bus request to check a storage partition against the partitions already in use. The
 * partition itself is nullable, while the id, the existing partitions and the protocol are
 * required.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ValidateStoragePartitionEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }

    public string? StoragePartition { get; set; }

    public required IList<string> ExistingStoragePartitions { get; init; }

    public required ProtocolType ProtocolType { get; set; }
}
