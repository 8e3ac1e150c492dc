namespace jalridex.mdcs.discovery.service;

public interface IFileIdentityService<in T>
{
    /// <summary>
    /// Records the identity of a storage object; false when the same object (path, last modified time
    /// and hash) was already recorded for the storage.
    /// </summary>
    Task<bool> CreateFileIdentity(T item, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the recorded identity of a storage object (path and hash), so it counts as new again.
    /// </summary>
    Task DeleteFileIdentity(T item, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default);
}
