/*
 * Keeps core pool documents in the core_pools collection. It offers lookup by Id, listing, single
 * and bulk insert, rename and delete through the shared IDatabase. The default pool is simply the
 * first document the database returns; nothing here marks a pool as default or sorts the
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public sealed class CorePoolProvider : ICorePoolProvider
    {
        private const string CollectionName = "core_pools";

        private readonly IDatabase _database;

        public CorePoolProvider(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public Task<CorePool> GetById(string id, CancellationToken cancellationToken = default)
        {
            var filter = Builders<CorePool>.Filter.Eq(e => e.Id, id);

            return _database.GetOneByFilter(filter, CollectionName, null, cancellationToken);
        }

        public Task<IEnumerable<CorePool>> GetAll(CancellationToken cancellationToken = default)
        {
            return _database.GetAll<CorePool>(CollectionName, cancellationToken);
        }

        /// <summary>
        /// Which pool counts as default depends on the order in which GetFirst reads documents, not
        /// on any field of CorePool.
        /// </summary>
        public Task<CorePool> GetDefault(CancellationToken cancellationToken = default)
        {
            return _database.GetFirst<CorePool>(CollectionName, cancellationToken);
        }

        public Task<bool> Add(CorePool corePool, CancellationToken cancellationToken = default)
        {
            return _database.InsertOne(corePool, CollectionName, cancellationToken);
        }
        
        /// <summary>
        /// Unlike Add, this returns no success flag; the task only signals completion.
        /// </summary>
        public Task AddMany(IEnumerable<CorePool> corePools, CancellationToken cancellationToken = default)
        {
            return _database.InsertMany(corePools, CollectionName, cancellationToken);
        }

        public Task<bool> Update(CorePool corePool, CancellationToken cancellationToken = default)
        {
            var updateDefinition = UpdateDefinition(corePool);

            return _database.UpdateOne(corePool.Id, updateDefinition, CollectionName, cancellationToken);
        }

        public Task<bool> Delete(string id, CancellationToken cancellationToken = default)
        {
            return _database.DeleteOne<CorePool>(id, CollectionName, cancellationToken);
        }

        /// <summary>
        /// Only Name is written, so every other stored field of the pool stays as it was. In
        /// Update, corePool.Id picks the document.
        /// </summary>
        private static UpdateDefinition<CorePool> UpdateDefinition(CorePool corePool)
        {
            return Builders<CorePool>.Update
                .Set(m => m.Name, corePool.Name);
        }
    }
}
