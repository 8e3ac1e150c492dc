/*
 * Persists CDR file mappings in the cdr_file_mappings collection. Each mapping holds original,
 * sanitized, encrypted and decrypted file entries, each with a path and an etag. One lookup
 * matches a path and hash against any of the four entries, another against the encrypted entry
 * only. Deletes take either one Id or a set of Ids, and updates apply a definition the caller
 * builds. Every call goes to the shared IDatabase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public sealed class CdrFileMappingsProvider : ICdrFileMappingsProvider
    {
        private const string CollectionName = "cdr_file_mappings";

        private readonly IDatabase _database;

        public CdrFileMappingsProvider(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public Task<bool> Add(CdrFileMapping cdrFileMapping, CancellationToken cancellationToken = default)
        {
            return _database.InsertOne(cdrFileMapping, CollectionName, cancellationToken);
        }

        public Task<bool> Delete(string cdrFileMappingId, CancellationToken cancellationToken = default)
        {
            var filter = Builders<CdrFileMapping>.Filter.Eq(f => f.Id, cdrFileMappingId);
            return _database.DeleteOne<CdrFileMapping>(filter, CollectionName, cancellationToken);
        }

        /// <summary>
        /// The caller supplies the whole update definition, so which fields change is decided
        /// outside this class. cdrFileMappingId selects the document.
        /// </summary>
        public Task<bool> UpdateFileMapping(string cdrFileMappingId, UpdateDefinition<CdrFileMapping> updateDefinition, CancellationToken cancellationToken = default)
        {
            return _database.UpdateOne(cdrFileMappingId, updateDefinition, CollectionName, cancellationToken);
        }

        /// <summary>
        /// All matches are fetched sorted by Id descending and the first is kept. The result is the
        /// match with the greatest Id, or null when nothing matches.
        /// </summary>
        public async Task<CdrFileMapping> GetLatestByFilePathAndHash(string path, string hash, CancellationToken cancellationToken = default)
        {
            var filter = FilterByFilePathAndHash(path, hash);
            var sorting = GetDescendingById();

            var cdrFileMappings = await _database.GetAllByFilterSorted(filter, sorting, CollectionName, cancellationToken)
                .ConfigureAwait(false);

            return cdrFileMappings.FirstOrDefault();
        }

        public Task<DbDeleteResult> DeleteAllByIds(IEnumerable<string> cdrMappingsIds, CancellationToken cancellationToken = default)
        {
            // An empty id list gives an $in with no values, which matches and deletes nothing.
            var filter = Builders<CdrFileMapping>.Filter.In(c => c.Id, cdrMappingsIds);
            return _database.DeleteAll<CdrFileMapping>(filter, CollectionName, cancellationToken);
        }

        /// <summary>
        /// Checks only the encrypted entry and applies no sort. If several mappings share that path
        /// and etag, which one comes back is not decided here.
        /// </summary>
        public Task<CdrFileMapping> GetByEncryptedFilePathAndHash(string path, string hash, CancellationToken cancellationToken = default)
        {
            var filter = FilterByEncryptedFile(path, hash);

            return _database.GetOneByFilter(filter, CollectionName, null, cancellationToken);
        }

        private static SortDefinition<CdrFileMapping> GetDescendingById()
        {
            return Builders<CdrFileMapping>.Sort.Descending(cfm => cfm.Id);
        }

        private static FilterDefinition<CdrFileMapping> FilterByFilePathAndHash(string path, string hash)
        {
            // A mapping matches when any one of its four file entries matches. For example, path
            // "a/b" with hash "h1" finds a mapping whose sanitized file is ("a/b", "h1") even if
            // its original file differs.
            return Builders<CdrFileMapping>.Filter.Or(
                FilterByOriginalFile(path, hash),
                FilterBySanitizedFile(path, hash),
                FilterByEncryptedFile(path, hash),
                FilterByDecryptedFile(path, hash)
            );
        }

        /// <summary>
        /// Path and etag must match on the same entry. An original file with path "a/b" and a
        /// sanitized file with etag "h1" do not together satisfy ("a/b", "h1"). The hash argument
        /// is compared with the Etag field.
        /// </summary>
        private static FilterDefinition<CdrFileMapping> FilterByOriginalFile(string path, string etag)
        {
            return Builders<CdrFileMapping>.Filter.And(
                Builders<CdrFileMapping>.Filter.Eq(sFile => sFile.OriginalFile.Path, path),
                Builders<CdrFileMapping>.Filter.Eq(sFile => sFile.OriginalFile.Etag, etag)
            );
        }

        private static FilterDefinition<CdrFileMapping> FilterBySanitizedFile(string path, string etag)
        {
            return Builders<CdrFileMapping>.Filter.And(
                Builders<CdrFileMapping>.Filter.Eq(sFile => sFile.SanitizedFile.Path, path),
                Builders<CdrFileMapping>.Filter.Eq(sFile => sFile.SanitizedFile.Etag, etag)
            );
        }

        private static FilterDefinition<CdrFileMapping> FilterByEncryptedFile(string path, string etag)
        {
            return Builders<CdrFileMapping>.Filter.And(
                Builders<CdrFileMapping>.Filter.Eq(sFile => sFile.EncryptedFile.Path, path),
                Builders<CdrFileMapping>.Filter.Eq(sFile => sFile.EncryptedFile.Etag, etag)
            );
        }

        private static FilterDefinition<CdrFileMapping> FilterByDecryptedFile(string path, string etag)
        {
            return Builders<CdrFileMapping>.Filter.And(
                Builders<CdrFileMapping>.Filter.Eq(sFile => sFile.DecryptedFile.Path, path),
                Builders<CdrFileMapping>.Filter.Eq(sFile => sFile.DecryptedFile.Etag, etag)
            );
        }
    }
}
