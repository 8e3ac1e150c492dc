/*
 * Records file identities in the file_identities collection, each matched by storage id, path,
 * content hash, last modified time and a real-time flag. Inserts run through a retry policy
 * obtained from IGenericProviderRetryPolicy, while reads and deletes go straight to the shared
 * IDatabase. A lookup needs all five fields to match, and a delete by path and hash ignores the
 * modified time. A paged read walks the whole collection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Driver;
using jalridex.mdcs.models;
using Polly;

namespace jalridex.mdcs.data.layer
{
    public sealed class FileIdentityProvider : IFileIdentityProvider
    {
        private const string CollectionName = "file_identities";

        private readonly IDatabase _database;
        private readonly IGenericProviderRetryPolicy _policy;

        public FileIdentityProvider(IDatabase database, IGenericProviderRetryPolicy policy)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
        }

        public async Task Add(FileIdentity fileIdentity, CancellationToken cancellationToken = default)
        {
            // The policy is requested on each call. The lambda calls InsertOne again on every
            // attempt, and the bool that InsertOne returns is not passed back to the caller.
            var policy = _policy.CreateRetryPolicy();

            await policy.ExecuteAsync(async () =>
                await _database.InsertOne(fileIdentity, CollectionName, cancellationToken)
                    .ConfigureAwait(false)
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Matches the same fields as GetOne except LastModifiedTime, so every identity of that
        /// file is removed whatever its modified time. Two records for path p and hash h, one at
        /// 10:00 and one at 11:00, are both deleted, while GetOne with 10:00 finds only the first.
        /// </summary>
        public Task<DbDeleteResult> DeleteByPathAndHash(string filePath, string storageFileHash, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default)
        {
            var filter = FilterGetFileIdentityByPathAndHash(filePath, storageFileHash, storageId, isFromRealTime);

            return _database.DeleteAll<FileIdentity>(filter, CollectionName, cancellationToken);
        }

        public Task<DbDeleteResult> DeleteByIds(IEnumerable<string> fileIdentitiesIds, CancellationToken cancellationToken = default)
        {
            var filter = Builders<FileIdentity>.Filter.In(e => e.Id, fileIdentitiesIds);

            return _database.DeleteAll<FileIdentity>(filter, CollectionName, cancellationToken);
        }

        /// <summary>
        /// isFromRealTime is part of the match, so two records that differ only in that flag are
        /// distinct to GetOne.
        /// </summary>
        public Task<FileIdentity> GetOne(string filePath, DateTime lastModifiedTime, string storageFileHash, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default)
        {
            var filter = FilterGetFileIdentity(filePath, lastModifiedTime, storageFileHash, storageId, isFromRealTime);

            return _database.GetOneByFilter(filter, CollectionName, null, cancellationToken);
        }

        /// <summary>
        /// Streams the whole collection in batches of pageSize (1000 unless given), using an empty
        /// filter.
        /// </summary>
        public IAsyncEnumerable<IEnumerable<FileIdentity>> GetAllPaginated(int pageSize = 1000, CancellationToken cancellationToken = default)
        {
            return _database.GetAllByFilterPaginated(Builders<FileIdentity>.Filter.Empty, CollectionName, pageSize, cancellationToken);
        }

        private static FilterDefinition<FileIdentity> FilterGetFileIdentity(string filePath, DateTime lastModifiedTime, string storageFileHash, string storageId, bool isFromRealTime)
        {
            return Builders<FileIdentity>.Filter.And(
                Builders<FileIdentity>.Filter.Eq(fileIdentity => fileIdentity.StorageId, storageId),
                Builders<FileIdentity>.Filter.Eq(fileIdentity => fileIdentity.FilePath, filePath),
                Builders<FileIdentity>.Filter.Eq(fileIdentity => fileIdentity.LastModifiedTime, lastModifiedTime),
                Builders<FileIdentity>.Filter.Eq(fileIdentity => fileIdentity.StorageFileHash, storageFileHash),
                Builders<FileIdentity>.Filter.Eq(fileIdentity => fileIdentity.IsFromRealTime, isFromRealTime)
            );
        }
        
        private static FilterDefinition<FileIdentity> FilterGetFileIdentityByPathAndHash(string filePath, string storageFileHash, string storageId, bool isFromRealTime)
        {
            return Builders<FileIdentity>.Filter.And(
                Builders<FileIdentity>.Filter.Eq(fileIdentity => fileIdentity.StorageId, storageId),
                Builders<FileIdentity>.Filter.Eq(fileIdentity => fileIdentity.FilePath, filePath),
                Builders<FileIdentity>.Filter.Eq(fileIdentity => fileIdentity.StorageFileHash, storageFileHash),
                Builders<FileIdentity>.Filter.Eq(fileIdentity => fileIdentity.IsFromRealTime, isFromRealTime)
            );
        }
    }
}
