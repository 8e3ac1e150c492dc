/*
 * Serializable account record that carries protocol and vendor as plain integers. Credentials is
 * required yet nullable, so initializers must set it, but null is accepted.
 */
namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class AccountWithNewStoragesDto
{
    public required string Name { get; set; }
    public required string Id { get; set; }
    public required string? Credentials { get; set; }
    public required int ProtocolType { get; set; }
    public int? VendorType { get; set; }
    public required bool AutoDiscovery { get; set; }
    public required string AutodiscoveryDestinationGroupId { get; set; }
}
