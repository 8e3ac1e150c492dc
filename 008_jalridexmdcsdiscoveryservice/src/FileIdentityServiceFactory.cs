/*
 * Builds identity services that share one identity provider and differ only in the selector
 * turning a storage object into a path, last modified time and hash. CreateFileIdentity looks that
 * triple up with the storage id and real-time flag, adds a record only when none exists, and
 * reports whether it added one. DeleteFileIdentity removes by path and hash alone. Discovery
 * creates an identity before storing a file and deletes it when processing fails, so the object is
 * taken as new on the next attempt.
 */
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.box;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

/// <summary>
/// One identity service per storage kind, each reading path, last modified time and hash off that
/// storage's object the way its discovery writes them into the File record.
/// </summary>
public sealed class FileIdentityServiceFactory : IFileIdentityServiceFactory
{
    private readonly IFileIdentityProvider _fileIdentityProvider;

    public FileIdentityServiceFactory(IFileIdentityProvider fileIdentityProvider)
    {
        _fileIdentityProvider = fileIdentityProvider ?? throw new ArgumentNullException(nameof(fileIdentityProvider));
    }

    /// <summary>
    /// Key, UTC LastModified and trimmed ETag match what the S3 discovery writes into the File
    /// record's Path, LastModified and Hash.
    /// </summary>
    public IFileIdentityService<S3Object> CreateAmazonS3FileIdentityService() =>
        new FileIdentityService<S3Object>(_fileIdentityProvider, o => (o.Key, o.LastModified.ToUniversalTime(), o.TrimmedETag()));

    public IFileIdentityService<AzureBlobFile> CreateAzureBlobFileIdentityService() =>
        new FileIdentityService<AzureBlobFile>(_fileIdentityProvider, o => (o.Path, o.LastModifiedDate, o.Hash));

    /// <summary>
    /// A Box file without ModifiedAt uses the minimum UTC value, so it is still recorded and
    /// matched by path and Sha1.
    /// </summary>
    public IFileIdentityService<Box.V2.Models.BoxFile> CreateBoxFileIdentityService() =>
        new FileIdentityService<Box.V2.Models.BoxFile>(_fileIdentityProvider, o => (o.GetFullPath(), o.ModifiedAt ?? DateTimeHelper.MinValueUtc, o.Sha1));

    /// <summary>
    /// The drive item's time is converted to UTC, with the same minimum-value fallback when absent.
    /// </summary>
    public IFileIdentityService<OneDriveFile> CreateOneDriveFileIdentityService() =>
        new FileIdentityService<OneDriveFile>(_fileIdentityProvider, o => (o.File.Path, o.DriveItem.LastModifiedDateTime?.UtcDateTime ?? DateTimeHelper.MinValueUtc, o.File.Hash));

    public IFileIdentityService<SmbFile> CreateSmbFileIdentityService() =>
        new FileIdentityService<SmbFile>(_fileIdentityProvider, o => (o.Path, o.LastModifiedDate, o.Hash));
}

internal sealed class FileIdentityService<T> : IFileIdentityService<T>
{
    private readonly IFileIdentityProvider _fileIdentityProvider;
    private readonly Func<T, (string Path, DateTime LastModified, string Hash)> _identityOf;

    public FileIdentityService(IFileIdentityProvider fileIdentityProvider, Func<T, (string, DateTime, string)> identityOf)
    {
        _fileIdentityProvider = fileIdentityProvider;
        _identityOf = identityOf;
    }

    public async Task<bool> CreateFileIdentity(T item, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var (path, lastModified, hash) = _identityOf(item);

        // All five values must match; an object re-uploaded under the same path with a new hash or
        // modified time is taken as new.
        var existing = await _fileIdentityProvider.GetOne(path, lastModified, hash, storageId, isFromRealTime, cancellationToken).ConfigureAwait(false);
        // An existing match returns false without writing anything.
        if (existing != null) return false;

        await _fileIdentityProvider.Add(new FileIdentity
        {
            FilePath = path, LastModifiedTime = lastModified, StorageFileHash = hash, StorageId = storageId,
            IsFromRealTime = isFromRealTime
        }, cancellationToken).ConfigureAwait(false);
        return true;
    }

    public async Task DeleteFileIdentity(T item, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default)
    {
        var (path, _, hash) = _identityOf(item);
        // The last modified time is ignored here, so every record of this path and hash for the
        // storage and flag is targeted, whatever its time.
        await _fileIdentityProvider.DeleteByPathAndHash(path, hash, storageId, isFromRealTime, cancellationToken).ConfigureAwait(false);
    }
}
