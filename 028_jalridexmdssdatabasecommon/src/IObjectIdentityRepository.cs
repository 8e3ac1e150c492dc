/*
 * Contract for ObjectIdentity rows: lookup by id or by identity hash, update through
 * SetPropertyCalls expressions, and bulk deletion by ids or of orphans.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

public interface IObjectIdentityRepository
{
    Task<bool> Add(ObjectIdentity objectIdentity, CancellationToken cancellationToken = default);
    /// <summary>
    /// Overload that also takes a ProcessingType; the next one matches on the hash alone.
    /// </summary>
    Task<ObjectIdentity?> GetByObjectIdentityHash(string objectIdentityHash, ProcessingType processingType, CancellationToken cancellationToken = default);
    Task<ObjectIdentity?> GetByObjectIdentityHash(string objectIdentityHash, CancellationToken cancellationToken = default);
    Task<ObjectIdentity?> GetById(string identityId, CancellationToken cancellationToken = default);
    Task<bool> Update(string identityId, Expression<Func<SetPropertyCalls<ObjectIdentity>, SetPropertyCalls<ObjectIdentity>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> DeleteByIds(IEnumerable<string> objectIdentitiesId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes no filter and returns an int count.
    /// </summary>
    Task<int> DeleteOrphanedObjectIdentities(CancellationToken cancellationToken = default);
}
