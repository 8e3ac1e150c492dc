/*
 * Storage entry as carried in a vpack, with id, vendor and protocol types, credentials, ownership
 * ids and status. Required members must be given in the object initializer, and every property is
 * init-only, so an instance cannot change after creation.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.ocm;

[Serializable]
public sealed class StorageVPackDto
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required StorageVendorType StorageVendorType { get; init; }
    public required StorageProtocolType StorageProtocolType { get; init; }
    public string? StorageClientId { get; init; }
    public string? CredentialsFile { get; init; }
    public string? Credentials { get; init; }
    public required string Source { get; init; }
    public string? GroupId { get; init; }
    public string? AccountId { get; init; }
    public string? WorkflowId { get; init; }
    public string? StorageFunctionality { get; init; }
    public bool? TransferMetadataAndChecksum { get; init; }
    public required NewStorageStatus StorageStatus { get; init; }
}
