/*
 * Declares the data-access contract for StorageSql rows. Single-row lookups by id, name or client
 * id return a nullable StorageSql, while group, account and listing queries return collections,
 * and writes report success as a bool.
 */
using System.Linq.Expressions;
using jalridex.mdss.database.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.storages.service;

internal interface IStorageRepository
{
    Task<StorageSql?> GetById(string storageId, CancellationToken cancellationToken = default);
    Task<StorageSql?> GetByName(string name, CancellationToken cancellationToken = default);
    Task<IEnumerable<StorageSql>> GetByGroupId(string groupId, CancellationToken cancellationToken = default);
    Task<IEnumerable<StorageSql>> GetByAccountId(string accountId, CancellationToken cancellationToken = default);
    Task<StorageSql?> GetByClientId(string clientId, CancellationToken cancellationToken = default);
    Task<IEnumerable<StorageSql>> GetAll(CancellationToken cancellationToken = default);
    /// <summary>
    /// Paging, filtering and sorting are all driven by the single StorageEnumerationFilter
    /// argument.
    /// </summary>
    Task<IEnumerable<StorageSql>> GetAllPagedFilteredAndSorted(StorageEnumerationFilter storageEnumerationFilter, CancellationToken cancellationToken = default);
    Task<int> CountAll(CancellationToken cancellationToken = default);
    Task<bool> Add(StorageSql storage, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update and UpdateWithCount take a chain of EF Core SetProperty calls that name only the
    /// columns to change. UpdateWithCount also returns updatedCount, so a caller can tell 0 updated
    /// rows from 1.
    /// </summary>
    Task<bool> Update(string storageId, Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<(bool success, int updatedCount)> UpdateWithCount(string storageId, Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> Delete(string storageId, CancellationToken cancellationToken = default);
    /// <summary>
    /// All three parameters are strings, in the order account id, credentials, storage id, so
    /// swapped arguments still compile.
    /// </summary>
    Task<bool> UpdateAccount(string accountId, string storageCredentials, string storageId, CancellationToken cancellationToken = default);
}
