/*
 * Contract for ObjectRemediationAction rows: bulk insert, bulk delete by ids, and update through a
 * SetPropertyCalls expression.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

public interface IObjectRemediationActionRepository
{
    Task AddRange(IEnumerable<ObjectRemediationAction> objectRemediationActionsSqls, CancellationToken cancellationToken = default);
    /// <summary>
    /// Parameters are named fileIds and fileId here and below, so these rows are addressed by file
    /// id.
    /// </summary>
    Task<bool> DeleteByIds(IEnumerable<string> fileIds, CancellationToken cancellationToken = default);
    Task<bool> Update(string fileId, Expression<Func<SetPropertyCalls<ObjectRemediationAction>, SetPropertyCalls<ObjectRemediationAction>>> updateDefinition, CancellationToken cancellationToken = default);
}
