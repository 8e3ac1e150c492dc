/*
 * Storage input mirroring StorageVPackDto without Id, StorageClientId, StorageFunctionality or
 * StorageStatus. Name, both type enums and Source are required in the initializer; everything else
 * is optional and init-only.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.ocm;

[Serializable]
public sealed class VPackStorageParameters
{
    public required string Name { get; init; }
    public required StorageVendorType StorageVendorType { get; init; }
    public required StorageProtocolType StorageProtocolType { get; init; }
    public string? CredentialsFile { get; init; }
    public string? Credentials { get; init; }
    public required string Source { get; init; }
    public bool? TransferMetadataAndChecksum { get; init; }
    public string? GroupId { get; init; }
    public string? AccountId { get; init; }
    public string? WorkflowId { get; init; }
}
