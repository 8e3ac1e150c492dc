/*
 * Maps database object-identity records and their actions to DTOs, copying each field across. A
 * null identity maps to null, and a null action list stays null instead of becoming an empty list.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.discovery.service
{
    internal static class ObjectIdentityExtensions
    {
        public static ObjectIdentityDto? ToObjectIdentity(this ObjectIdentity? objectIdentity)
        {
            if (objectIdentity != null)
            {
                return new ObjectIdentityDto
                {
                    Id = objectIdentity.Id,
                    StorageId = objectIdentity.StorageId,
                    LastModifiedTime = objectIdentity.LastModifiedTime,
                    StorageObjectHash = objectIdentity.StorageObjectHash,
                    Path = objectIdentity.Path,
                    ProcessingType = objectIdentity.ProcessingType,
                    Type = objectIdentity.Type,
                    ObjectIdentityHash = objectIdentity.ObjectIdentityHash,
                    ObjectIdentityActions = objectIdentity.ObjectIdentityActions?.Select(a => ToObjectIdentityAction(a)).ToList(),
                    TenantId = objectIdentity.TenantId,
                    LastUpdated = objectIdentity.LastUpdated
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a new DTO for one action. Remediation is cast by its underlying value, so the
        /// source values must match the members of IdentityActionRemediationType; a null
        /// remediation stays null.
        /// </summary>
        public static ObjectIdentityActionDto ToObjectIdentityAction(this ObjectIdentityAction sql) => new()
        {
            Id = sql.Id,
            ObjectIdentityId = sql.ObjectIdentityId,
            ActionCategory = sql.ActionCategory,
            Date = sql.Date,
            Path = sql.Path,
            LinkedObjectIdentityId = sql.LinkedObjectIdentityId,
            Remediation = sql.Remediation == null ? null : (jalridex.mdss.core.infrastructure.IdentityActionRemediationType)sql.Remediation,
            TenantId = sql.TenantId,
            LastUpdated = sql.LastUpdated
        };
    }
}
