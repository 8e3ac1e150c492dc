/*
 * A stored storage record as carried by bus events and RPC replies; id, name, source, type,
 * status, account and group are all required, while the workflow id may be null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class StorageMessage
{
    public required string StorageFunctionality { get; set; }
    public required string Id { get; set; }
    public required string Name { get; set; }
    public required string Source { get; set; }
    public required StorageType StorageType { get; set; }
    public required StorageStatus StorageStatus { get; set; }
    public required string AccountId { get; set; }
    public required string GroupId { get; set; }
    public string? WorkflowId { get; set; }
}
