/*
 * Declares asynchronous storage operations for API keys, looked up by string id, stored value or
 * owning user id. Updates take an EF Core SetPropertyCalls expression, so callers name the columns
 * to set instead of passing a whole entity.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Repository interface for API key database operations
/// </summary>
internal interface IApiKeyRepository 
{
    Task<IEnumerable<ApiKey>> GetAll(CancellationToken cancellationToken = default);
    Task<ApiKey?> GetById(string id, CancellationToken cancellationToken = default);
    Task<ApiKey?> GetByValue(string value, CancellationToken cancellationToken = default);
    Task<IEnumerable<ApiKey>> GetByUserId(string userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a single nullable key for the user rather than the full list.
    /// </summary>
    Task<ApiKey?> GetByUserIdLastCreated(string userId, CancellationToken cancellationToken = default);
    Task<bool> Add(ApiKey apiKey, CancellationToken cancellationToken = default);
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<ApiKey>, SetPropertyCalls<ApiKey>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Removes keys by owning user rather than by key id.
    /// </summary>
    Task<bool> DeleteByUserId(string userId, CancellationToken cancellationToken = default);
}
