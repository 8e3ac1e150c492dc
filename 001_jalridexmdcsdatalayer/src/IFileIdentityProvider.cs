/*
 * Declares storage for file identities. GetOne matches on path, last modified time, storage hash,
 * storage id and the real-time flag, while DeleteByPathAndHash takes no time and so cannot target
 * a single modification time. GetAllPaginated streams pages of 100 items by default.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IFileIdentityProvider
    {
        Task Add(FileIdentity fileIdentity, CancellationToken cancellationToken = default);
        Task<FileIdentity> GetOne(string filePath, DateTime lastModifiedTime, string storageFileHash, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default);
        IAsyncEnumerable<IEnumerable<FileIdentity>> GetAllPaginated(int pageSize = 100, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteByIds(IEnumerable<string> fileIdentitiesId, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteByPathAndHash(string filePath, string storageFileHash, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default);
    }
}
