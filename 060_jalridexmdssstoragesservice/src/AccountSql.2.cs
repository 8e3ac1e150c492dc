using jalridex.mdss.core.infrastructure;
using System;

namespace jalridex.mdss.storages.service;

/// <summary>
/// This classes represent the one-stop-shops in the database.
/// For storages see <see cref="StorageSql"/>
/// and for groups see <see cref="GroupSql"/>.
/// </summary>
public class AccountSql
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Nullable here, unlike the non-null VendorType on storages.
    /// </summary>
    public VendorType? VendorType { get; set; }

    public ProtocolType ProtocolType { get; set; }

    /// <summary>
    /// Required column. Per its summary, IEncryptionService.OnStarted overwrites the stored secret
    /// with an encrypted one.
    /// </summary>
    public string Credentials { get; set; }

    public bool AutoDiscovery { get; set; }

    /// <summary>
    /// Required even when AutoDiscovery is false; deleting the referenced group deletes this
    /// account.
    /// </summary>
    public string AutodiscoveryDestinationGroupId { get; set; }

    /// <summary>
    /// The id of the tenant. Default value is null for environments without multi-tenant support.
    /// </summary>
    public string? TenantId { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime LastUpdated { get; set; }
}
