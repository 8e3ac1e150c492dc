/*
 * Entity for the storages table. Status, StatusMessage and StorageFunctionality are settable so
 * they can change after creation, while the other identity and classification fields are
 * init-only. GroupId and AccountId are the foreign keys. The Group and Account navigations are
 * nullable because EF fills them only when it loads the related rows.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class StorageSql : IAuditable, IMultiTenant
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string ClientId { get; init; }
    public required string Source { get; init; }
    public required string StorageFunctionality { get; set; }
    public required string TypeName { get; init; }
    public required StorageCategoryType CategoryType { get; init; }
    public required StorageProtocolType ProtocolType { get; init; }
    public required StorageVendorType VendorType { get; init; }
    public required StorageStatusType Status { get; set; }
    public string? StatusMessage { get; set; }
    public required string GroupId { get; init; }
    public required string AccountId { get; init; }
    public string? DefaultWorkflowId { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }

    public GroupSql? Group { get; init; }
    public AccountSql? Account { get; init; }
}
