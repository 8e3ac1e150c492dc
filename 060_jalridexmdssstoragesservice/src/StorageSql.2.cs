/*
 * Storage database row that extends StorageBase with its owning account and group, tenant, client
 * id, status message and timestamps.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages.service;

/// <summary>
/// This class represents the storage type in the database.
/// </summary>
public class StorageSql : StorageBase
{
    public string? StatusMessage { get; set; }

    /// <summary>
    /// Must be unique across all storages, because of the unique ClientId index.
    /// </summary>
    public string ClientId { get; set; }

    public string AccountId { get; set; }

    public string GroupId { get; set; }

    public string? DefaultWorkflowId { get; set; }

    public string? TenantId { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime LastUpdated { get; set; }
}
