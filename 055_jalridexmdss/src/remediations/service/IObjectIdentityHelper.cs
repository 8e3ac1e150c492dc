/*
 * Declares operations on object identities, addressed by identity id and often by an identity hash
 * as well. Get resolves an identity from query data. Update, Delete and UpdateActions report only
 * success or failure as a bool. CreateLinkedObjectIdentity returns the new identity. AddOldActions
 * takes both a current and an old object id, and UpdateFileAndResults takes an old identity id and
 * returns the resulting file.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;
internal interface IObjectIdentityHelper
{
    Task<ObjectIdentityDto> Get(ObjectIdentityQueryData originalObjectQueryData, CancellationToken cancellationToken = default);
    Task<bool> Update(string objectIdentityId, UpdateObjectIdentity newObjectIdentity, CancellationToken cancellationToken = default);
    Task<bool> Delete(string objectIdentityId, CancellationToken cancellationToken = default);
    Task<bool> UpdateActions(string objectId, string objectIdentityHash, RemediationDetails remediationDetails,
        CancellationToken cancellationToken = default);
    Task<ObjectIdentityDto> CreateLinkedObjectIdentity(string objectIdentityId, string objectIdentityHash,
        CreateAndLinkObjectIdentityData createAndLinkObjectIdentityData,
        CancellationToken cancellationToken = default);
    Task AddOldActions(string objectId, string oldObjectId, string objectIdentityHash, RemediationDetails remediationDetails,
        CancellationToken cancellationToken = default);
    Task<FileDto> UpdateFileAndResults(string objectIdentityId,
        string objectIdentityHash,
        string oldObjectIdentityId,
        string path,
        string hash,
        string scanId,
        CancellationToken cancellationToken = default);
}
