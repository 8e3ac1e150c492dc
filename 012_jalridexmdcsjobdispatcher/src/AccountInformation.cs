/*
 * Serializable account record. Every required property must be set in any object initializer,
 * while Credentials and ContentOfCredentialsFile may stay null. Protocol and vendor types come
 * from the core infrastructure namespace.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class AccountInformation
{
    public required string Name { get; set; }
    public required string Description { get; set; }
    public string? Credentials { get; set; }
    public string? ContentOfCredentialsFile { get; set; }
    public required StorageProtocolTypeDto ProtocolType { get; set; }
    public required bool AutoDiscovery { get; set; }
    public required string GroupId { get; set; }
    public required IEnumerable<string> StorageIds { get; set; }
    public required StorageVendorTypeDto VendorType { get;set; }
}
