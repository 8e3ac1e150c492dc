/*
 * Defines how object identities are found, hashed, added and updated for a scan. A lookup takes an
 * already hashed identity plus a storage id, and CreateObjectIdentityHash builds a hash from
 * object information and a storage id.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

internal interface IObjectIdentityService
{
    public Task<ObjectIdentityDto> GetExistingObjectIdentity(
        ObjectInformation objectInformation,
        string hashedObjectIdentity,
        string storageId,
        ProcessingType processingType,
        CancellationToken cancellationToken);
    string CreateObjectIdentityHash(ObjectInformation objectInformation, string storageId);
    Task<(bool, string, string)> AddObjectIdentity(ObjectInformation objectInformation, ScanDto scan, ProcessingType processingType, CancellationToken cancellationToken);
    /// <summary>
    /// The folder discovery time may be null. Add and update both return an unnamed tuple of a flag
    /// and two strings.
    /// </summary>
    Task<(bool, string, string)> UpdateObjectIdentity(ObjectIdentityDto existingObjectIdentity, ScanDto scan, DateTime? folderDiscoveredTime, CancellationToken cancellationToken);
}
