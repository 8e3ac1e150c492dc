/*
 * Keeps MetaDefender Core entries in the "mdcores" collection through IDatabase, supporting lookup
 * by id or core pool, counting, inserting, updating and deleting. Filters and the partial update
 * are built with the MongoDB driver's Builders. The core pool filter comes from
 * MetaDefenderCoreFilterDefinitions, so reading and deleting by pool use the same condition. No
 * retry policy is applied to any call.
 */
using MongoDB.Driver;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.data.layer;

public sealed class MetaDefenderCoreProvider : IMetaDefenderCoreProvider
{
    private readonly IDatabase _database;

    public MetaDefenderCoreProvider(IDatabase database)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public Task<MetaDefenderCore> GetById(string id, CancellationToken cancellationToken = default)
    {
        return _database.GetOneByFilter(
            MdCoreIdFilterDefinition(id),
            "mdcores",
            null,
            cancellationToken
        );
    }

    public Task<IEnumerable<MetaDefenderCore>> GetAll(CancellationToken cancellationToken = default)
    {
        return _database.GetAll<MetaDefenderCore>(
            "mdcores",
            cancellationToken
        );
    }

    public Task<IEnumerable<MetaDefenderCore>> GetAllByCorePoolId(string corePoolId, CancellationToken cancellationToken = default)
    {
        return _database.GetAllByFilter(
            MetaDefenderCoreFilterDefinitions.CorePoolIdFilterDefinition(corePoolId),
            "mdcores",
            cancellationToken
        );
    }

    private static FilterDefinition<MetaDefenderCore> MdCoreIdFilterDefinition(string id)
    {
        return Builders<MetaDefenderCore>.Filter.Eq(e => e.Id, id);
    }

    public Task<long> CountAll(CancellationToken cancellationToken = default)
    {
        // The empty filter counts every document in the collection.
        return _database.CountByFilter<MetaDefenderCore>(
            FilterDefinition<MetaDefenderCore>.Empty,
            "mdcores",
            cancellationToken
        );
    }

    public Task<bool> Add(MetaDefenderCore metaDefenderCore, CancellationToken cancellationToken = default)
    {
        return _database.InsertOne(
            metaDefenderCore,
            "mdcores",
            cancellationToken
        );
    }

    /// <summary>
    /// Locates the stored document by metaDefenderCore.Id and rewrites only the six fields set in
    /// UpdateDefinition; Id and any other stored field keep their values.
    /// </summary>
    public Task<bool> Update(MetaDefenderCore metaDefenderCore, CancellationToken cancellationToken = default)
    {
        return _database.UpdateOne(
            metaDefenderCore.Id,
            UpdateDefinition(metaDefenderCore),
            "mdcores",
            cancellationToken
        );
    }

    /// <summary>
    /// Hands the whole sequence to a single InsertMany call; unlike Add, it reports no success
    /// flag.
    /// </summary>
    public Task InsertMany(IEnumerable<MetaDefenderCore> metaDefenderCoreList, CancellationToken cancellationToken = default)
    {
        return _database.InsertMany(
            metaDefenderCoreList,
            "mdcores",
            cancellationToken
        );
    }

    public Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        return _database.DeleteOne<MetaDefenderCore>(
            id,
            "mdcores",
            cancellationToken
        );
    }

    public Task<DbDeleteResult> DeleteAllByCorePoolId(string corePoolId, CancellationToken cancellationToken = default)
    {
        return _database.DeleteAll<MetaDefenderCore>(
            MetaDefenderCoreFilterDefinitions.CorePoolIdFilterDefinition(corePoolId),
            "mdcores",
            cancellationToken
        );
    }

    /// <summary>
    /// Copies Url, Ip, ApiKey, Timeout, UserAgent and WorkflowRule from the given object; a null in
    /// any of them is written as null, not skipped.
    /// </summary>
    private static UpdateDefinition<MetaDefenderCore> UpdateDefinition(MetaDefenderCore mdCore)
    {
        return Builders<MetaDefenderCore>.Update
            .Set(m => m.Url, mdCore.Url)
            .Set(m => m.Ip, mdCore.Ip)
            .Set(m => m.ApiKey, mdCore.ApiKey)
            .Set(m => m.Timeout, mdCore.Timeout)
            .Set(m => m.UserAgent, mdCore.UserAgent)
            .Set(m => m.WorkflowRule, mdCore.WorkflowRule);
    }
}
