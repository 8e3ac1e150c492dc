/*
 * Stores and looks up API key documents in the api_keys collection, handing every operation to the
 * shared IDatabase. Lookups by Id or by Value return a single key. Reads and deletes by user share
 * one filter that also checks the key type. Updates rewrite only the key's Value and CreatedAt,
 * with the document chosen by Id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    internal sealed class ApiKeyProvider : IApiKeyProvider
    {
        private const string CollectionName = "api_keys";

        private readonly IDatabase _database;

        public ApiKeyProvider(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public Task<ApiKey> GetById(string id, CancellationToken cancellationToken = default)
        {
            var filter = Builders<ApiKey>.Filter.Eq(o => o.Id, id);

            return _database.GetOneByFilter(filter, CollectionName, null, cancellationToken);
        }

        public Task<ApiKey> GetByValue(string value, CancellationToken cancellationToken = default)
        {
            var filter = Builders<ApiKey>.Filter.Eq(o => o.Value, value);

            return _database.GetOneByFilter(filter, CollectionName, null, cancellationToken);
        }

        /// <summary>
        /// Returns every key the user owns, not just one. Keys of another ApiKeyType are left out
        /// even if their details carry the same user id.
        /// </summary>
        public Task<IEnumerable<ApiKey>> GetByUserId(string userId, CancellationToken cancellationToken = default)
        {
            var filter = ApiKeyUserIdFilter(userId);

            return _database.GetAllByFilter(filter, CollectionName, cancellationToken);
        }

        public Task<bool> Add(ApiKey apiKey, CancellationToken cancellationToken = default)
        {
            return _database.InsertOne(apiKey, CollectionName, cancellationToken);
        }

        public Task<bool> Update(ApiKey apiKey, CancellationToken cancellationToken = default)
        {
            var updateDefinition = UpdateDefinition(apiKey);

            return _database.UpdateOne(apiKey.Id, updateDefinition, CollectionName, cancellationToken);
        }

        public Task<bool> DeleteById(string id, CancellationToken cancellationToken = default)
        {
            return _database.DeleteOne<ApiKey>(id, CollectionName, cancellationToken);
        }

        public Task<DbDeleteResult> DeleteByUserId(string userId, CancellationToken cancellationToken = default)
        {
            var filter = ApiKeyUserIdFilter(userId);

            return _database.DeleteAll<ApiKey>(filter, CollectionName, cancellationToken);
        }

        /// <summary>
        /// Only Value and CreatedAt are written, so Type, Details and every other field keep their
        /// stored values. In Update, apiKey.Id selects the document.
        /// </summary>
        private static UpdateDefinition<ApiKey> UpdateDefinition(ApiKey apiKey)
        {
            return Builders<ApiKey>.Update
                .Set(o => o.Value, apiKey.Value)
                .Set(o => o.CreatedAt, apiKey.CreatedAt);
        }

        /// <summary>
        /// Both conditions must hold. A key with Type User and Details.UserId "u1" matches userId
        /// "u1", but a key of another type with that user id does not. The cast only names the
        /// Details.UserId field for the query the driver builds; it is not run against each key.
        /// </summary>
        private static FilterDefinition<ApiKey> ApiKeyUserIdFilter(string userId)
        {
            return Builders<ApiKey>.Filter.And(
                Builders<ApiKey>.Filter.Eq(o => o.Type, ApiKeyType.User),
                Builders<ApiKey>.Filter.Eq(o => ((ApiKeyUserDetails)o.Details).UserId, userId)
            );
        }
    }
}
