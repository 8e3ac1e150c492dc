/*
 * Converts database object-identity records and their action records into DTOs by copying each
 * field across, with the identity mapper calling the action mapper for every nested action.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.remediations.service;

internal static class ObjectIdentityExtensions
{
    /// <summary>
    /// If the record's actions collection is null, the DTO's collection stays null rather than
    /// becoming an empty list; otherwise each action is mapped in order into a new list.
    /// </summary>
    public static ObjectIdentityDto? ToObjectIdentity(this ObjectIdentity? sql)
    {
        // A null record yields null instead of a DTO with default fields.
        return sql == null
            ? null
            : new ObjectIdentityDto
            {
                Id = sql.Id,
                StorageId = sql.StorageId,
                LastModifiedTime = sql.LastModifiedTime,
                StorageObjectHash = sql.StorageObjectHash,
                Path = sql.Path,
                ProcessingType = sql.ProcessingType,
                Type = sql.Type,
                ObjectIdentityHash = sql.ObjectIdentityHash,
                TenantId = sql.TenantId,
                LastUpdated = sql.LastUpdated,
                ObjectIdentityActions = sql.ObjectIdentityActions?.Select(a => a.ToObjectIdentityAction()).ToList()
            };
    }
    
    public static ObjectIdentityActionDto ToObjectIdentityAction(this ObjectIdentityAction sql)
    {
        // Remediation is cast to the core infrastructure enum type, and a null value stays null;
        // every other field is copied unchanged.
        return new ObjectIdentityActionDto
        {
            Id = sql.Id,
            ObjectIdentityId = sql.ObjectIdentityId,
            ActionCategory = sql.ActionCategory,
            Date = sql.Date,
            Path = sql.Path,
            LinkedObjectIdentityId = sql.LinkedObjectIdentityId,
            Remediation = sql.Remediation == null ? null : (jalridex.mdss.core.infrastructure.IdentityActionRemediationType?)sql.Remediation,
            TenantId = sql.TenantId,
            LastUpdated = sql.LastUpdated,
        };
    }
}
