/*
 * Contract for Certificate rows: read all, insert one, and update one by id through a
 * SetPropertyCalls expression that names the columns to set.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

public interface ICertificateRepository
{
    Task<IEnumerable<Certificate>> GetAll(CancellationToken cancellationToken = default);
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<Certificate>, SetPropertyCalls<Certificate>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> Add(Certificate certificate, CancellationToken cancellationToken = default);
}
