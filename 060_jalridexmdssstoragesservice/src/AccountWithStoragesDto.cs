/*
 * Carries one account's settings together with an optional list of new storages under it. Every
 * property except the vendor type and the storages carries the required modifier, so it must be
 * set when the object is created.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    public class AccountWithStoragesDto
    {
        public required string Id { get; set; }
        public required string Name { get; set; }
        public required string Description { get; set; }
        public required string Credentials { get; set; }
        public required ProtocolType ProtocolType { get; set; }
        public StorageVendorType? VendorType { get; set; }
        public required bool AutoDiscovery { get; set; }
        public required string AutodiscoveryDestinationGroupId { get; set; }
        public IEnumerable<NewStorage>? Storages { get; set; }
    }
}
