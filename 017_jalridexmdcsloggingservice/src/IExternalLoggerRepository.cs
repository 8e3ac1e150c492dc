/*
 * Storage contract for ExternalLogger rows. Rows are read by id, all at once or by type, and are
 * written through calls that key on a string id and report the outcome as a bool.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Stores the external loggers of the external_loggers table.
/// </summary>
public interface IExternalLoggerRepository
{
    /// <summary>
    /// The result is nullable, so a caller has to handle an id that matches no row.
    /// </summary>
    Task<ExternalLogger?> GetById(string id, CancellationToken cancellationToken = default);

    Task<IEnumerable<ExternalLogger>> GetAll(CancellationToken cancellationToken = default);

    Task<IEnumerable<ExternalLogger>> GetAllByType(ExternalLoggerType externalLoggerType, CancellationToken cancellationToken = default);

    Task<bool> Add(ExternalLogger externalLogger, CancellationToken cancellationToken = default);

    Task<bool> Update(ExternalLogger updatedExternalLogger, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the SetPropertyCalls expression shape used by EF Core's ExecuteUpdate, so a caller can
    /// set chosen columns of one row rather than pass a whole entity.
    /// </summary>
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<ExternalLogger>, SetPropertyCalls<ExternalLogger>>> updateDefinition, CancellationToken cancellationToken = default);

    Task<bool> UpdateStatus(string id, bool isEnabled, CancellationToken cancellationToken = default);

    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}
