/*
 * Entity for the groups table. Identity fields are init-only, the timestamps are settable for
 * auditing, and Storages starts empty.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class GroupSql : IAuditable, IMultiTenant
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Description { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }

    public ICollection<StorageSql> Storages { get; init; } = [];
}
