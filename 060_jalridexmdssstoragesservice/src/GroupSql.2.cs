using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages.service;

/// <summary>
/// This classes represent the one-stop-shops in the database.
/// For storages see <see cref="StorageSql"/>
/// and for accounts see <see cref="AccountSql"/>.
/// </summary>
public class GroupSql
{
    /// <summary>
    /// A group owns storages and can be an account's autodiscovery destination; deleting it
    /// cascades to both.
    /// </summary>
    public string Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// The id of the tenant. Default value is null for environments without multi-tenant support.
    /// </summary>
    public string? TenantId { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime LastUpdated { get; set; }
}
