/*
 * Stores object identity records in the "object_identities" MongoDB collection by turning each
 * call into a filter or update definition and handing it to the injected database wrapper. A
 * lookup matches path, hash, storage id, modification time and processing type together. An action
 * update appends a key-value pair to the record's Actions array instead of replacing the record.
 * Paged reads use an empty filter, so they visit the whole collection.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.data.layer
{
    public sealed class ObjectIdentityProvider : IObjectIdentityProvider
    {
        private readonly IDatabase _database;

        #region constructor
        public ObjectIdentityProvider(IDatabase database)
        {
            // Rejecting null here means no later method meets a missing database.
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        #endregion constructor

        public async Task<bool> Add(ObjectIdentity objectIdentity, CancellationToken cancellationToken = default)
        {
            return await _database.InsertOne(objectIdentity, "object_identities", cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> UpdateActions(string objectId, KeyValuePair<ObjectAction, ObjectActionDetails> action, CancellationToken cancellationToken = default)
        {
            // Because the update is a push, calling this twice with the same action stores two
            // entries in the array.
            return await _database.UpdateOne<ObjectIdentity>(objectId, PushActionItem(action), "object_identities", cancellationToken).ConfigureAwait(false);
        }

        public async Task<ObjectIdentity> Get(string objectPath, string storageFileHash, string storageId, DateTime lastModifiedTime, ProcessingType processingType, CancellationToken cancellationToken = default)
        {
            return await _database.GetOneByFilter<ObjectIdentity>(FilterGetObjectIdentity(objectPath, storageFileHash, storageId, lastModifiedTime, processingType), "object_identities", null, cancellationToken).ConfigureAwait(false);
        }

        public Task<DbDeleteResult> DeleteByIds(IEnumerable<string> objectIdentitiesId, CancellationToken cancellationToken = default)
        {
            // The $in filter over Id matches only the listed ids that exist. An empty list matches
            // nothing, and ids not in the collection are skipped.
            return _database.DeleteAll<ObjectIdentity>(Builders<ObjectIdentity>.Filter.In(e => e.Id, objectIdentitiesId), "object_identities", cancellationToken);
        }

        public IAsyncEnumerable<IEnumerable<ObjectIdentity>> GetAllPaginated(int pageSize = 1000, CancellationToken cancellationToken = default)
            => _database.GetAllByFilterPaginated<ObjectIdentity>(Builders<ObjectIdentity>.Filter.Empty, "object_identities", pageSize, cancellationToken);


        private static FilterDefinition<ObjectIdentity> FilterGetObjectIdentity(
            string objectPath,
            string storageObjectHash,
            string storageId,
            DateTime lastModifiedTime,
            ProcessingType processingType)
        {
            // All five equalities must hold at once. LastModifiedTime is compared for exact
            // equality, so a time that differs at all does not match.
            return Builders<ObjectIdentity>.Filter.And(
                Builders<ObjectIdentity>.Filter.Eq(objectIdentity => objectIdentity.StorageId, storageId),
                Builders<ObjectIdentity>.Filter.Eq(objectIdentity => objectIdentity.Path, objectPath),
                Builders<ObjectIdentity>.Filter.Eq(objectIdentity => objectIdentity.StorageObjectHash, storageObjectHash),
                Builders<ObjectIdentity>.Filter.Eq(objectIdentity => objectIdentity.LastModifiedTime, lastModifiedTime),
                Builders<ObjectIdentity>.Filter.Eq(objectIdentity => objectIdentity.ProcessingType, processingType)
            );
        }

        private static UpdateDefinition<ObjectIdentity> PushActionItem(KeyValuePair<ObjectAction, ObjectActionDetails> action)
            => Builders<ObjectIdentity>.Update.Push(o => o.Actions, action);
    }
}
