namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A cloud or network account that storages are discovered under; Credentials stay encrypted.
/// </summary>
[Serializable]
public sealed class AccountDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public string Credentials { get; set; }
    public StorageProtocolType ProtocolType { get; set; }
    public StorageVendorType? VendorType { get; set; }
    public bool AutoDiscovery { get; set; }
    public string? AutodiscoveryDestinationGroupId { get; set; }
}
