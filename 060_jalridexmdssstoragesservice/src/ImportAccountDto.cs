/*
 * Carries the settings of one account to import: credentials, protocol, an optional vendor, and
 * auto-discovery with its destination group. Unlike AccountWithStoragesDto, the vendor here is
 * typed VendorType rather than StorageVendorType.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    public class ImportAccountDto
    {
        public required string Id { get; set; }
        public required string Name { get; set; }
        public required string Description { get; set; }
        public required string Credentials { get; set; }
        public required ProtocolType ProtocolType { get; set; }
        public VendorType? VendorType { get; set; }
        public required bool AutoDiscovery { get; set; }
        public required string AutodiscoveryDestinationGroupId { get; set; }
    }
}
