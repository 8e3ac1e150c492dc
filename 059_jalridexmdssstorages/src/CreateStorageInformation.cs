/*
 * Creation details for one storage. Group and account ids, source, functionality, vendor, protocol
 * and status are all required. Only the workflow id and the metadata-and-checksum transfer flag
 * may be left null, and a null flag differs from false.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class CreateStorageInformation
{
    public required string Name { get; set; }
    public required string Source { get; set; }
    public required string StorageFunctionality { get; set; }
    public required VendorType VendorType { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public required string GroupId { get; set; }
    public required string AccountId { get; set; }
    public required StorageStatus StorageStatus { get; set; }
    public string? WorkflowId { get; set; }
    public bool? TransferMetadataAndChecksum { get; set; }
}
