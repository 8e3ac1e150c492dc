/*
 * Declares storage for CDR file mappings, found by a file path plus hash on either the plain or
 * the encrypted path. UpdateFileMapping takes a MongoDB driver UpdateDefinition, so callers build
 * partial updates with the driver's builders; bulk removal by ids returns a DbDeleteResult.
 */
using jalridex.mdcs.models;
using MongoDB.Driver;

namespace jalridex.mdcs.data.layer
{
    public interface ICdrFileMappingsProvider
    {
        Task<bool> Add(CdrFileMapping cdrFileMapping, CancellationToken cancellationToken = default);
        Task<bool> Delete(string cdrFileMappingId, CancellationToken cancellationToken = default);
        Task<bool> UpdateFileMapping(string cdrFileMappingId, UpdateDefinition<CdrFileMapping> updateDefinition, CancellationToken cancellationToken = default);
        Task<CdrFileMapping> GetLatestByFilePathAndHash(string path, string hash, CancellationToken cancellationToken = default);
        Task<CdrFileMapping> GetByEncryptedFilePathAndHash(string path, string hash, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteAllByIds(IEnumerable<string> cdrMappingsIds, CancellationToken cancellationToken = default);
    }
}
