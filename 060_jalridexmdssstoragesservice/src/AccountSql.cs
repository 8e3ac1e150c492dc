/*
 * Entity for the accounts table. Identity and setup fields are init-only, while Credentials,
 * VendorType and the audit timestamps can change after creation. TenantId serves IMultiTenant, and
 * Storages starts as an empty collection, so a new instance never holds null there.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class AccountSql : IAuditable, IMultiTenant
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }
    public required string Credentials { get; set; }
    public required ProtocolType ProtocolType { get; init; }
    public required VendorType? VendorType { get; set; }
    public required bool AutoDiscovery { get; init; }
    public required string AutodiscoveryDestinationGroupId { get; init; }

    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
    public GroupSql AutodiscoveryDestinationGroup { get; init; }
    public ICollection<StorageSql> Storages { get; init; } = [];
}
