/*
 * Contract for ObjectIdentityAction rows attached to an object identity: insert, list and delete
 * by identity, and delete those older than a given time, returning an int count.
 */
namespace jalridex.mdss.database.common;

public interface IObjectIdentityActionRepository
{
    Task<bool> Add(ObjectIdentityAction objectIdentityAction, CancellationToken cancellationToken = default);
    Task<bool> AddRange(ObjectIdentityAction objectIdentityAction, CancellationToken cancellationToken = default);
    Task<bool> DeleteByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
    Task<int> DeleteOldObjectIdentityActions(DateTime dateTime, CancellationToken cancellationToken = default);
    Task<List<ObjectIdentityAction>> GetAllByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
}
