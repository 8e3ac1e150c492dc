/*
 * Bus request to check a storage's partition, which may be null, against the existing partitions
 * for a protocol.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class ValidateStoragePartitionEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }
    public string? StoragePartition { get; set; }
    /// <summary>
    /// Init-only, so the list reference is fixed after construction, though IList still lets its
    /// contents change.
    /// </summary>
    public required IList<string> ExistingStoragePartitions { get; init; }
    public required ProtocolType ProtocolType { get; set; }
}
