/*
 * Storage details used by the add, edit, update and validate events here. The group id, account
 * id, source, name, workflow id and transfer flag are all optional.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class StorageInformation
{
    /// <summary>
    /// This is not required but is initialized to null! to silence nullable warnings, so it stays
    /// null until set.
    /// </summary>
    public string Name { get; set; } = null!;
    public string? Source { get; set; }
    public required string StorageFunctionality { get; set; }
    public required VendorType VendorType { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public string? GroupId { get; set; }
    public string? AccountId { get; set; }
    public required StorageStatus StorageStatus { get; set; }
    public string? WorkflowId { get; set; }
    public bool? TransferMetadataAndChecksum { get; set; }
}
