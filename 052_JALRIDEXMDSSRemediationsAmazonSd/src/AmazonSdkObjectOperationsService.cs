/*
 * Carries out S3 object operations for remediations: it reads content through whichever downloader
 * matches, puts a stream at a key, renames by copy then delete, deletes one key and removes empty
 * folder markers. Every S3 call uses a client built from the relevant credentials. That client is
 * disposed when the method ends and always targets the bucket named by the storage source. S3
 * failures in upload, rename and delete are rethrown as the matching object exception with the S3
 * error inside, while folder deletion lets them through unwrapped.
 */
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.downloader;

namespace jalridex.mdss.remediations.amazonsdk.service;

/// <summary>
/// Object operations on an S3 bucket (the storage's Source) with the account's credentials.
/// Downloads go through the shared downloaders, so the source of a move may be any protocol.
/// </summary>
internal sealed class AmazonSdkObjectOperationsService(IAmazonClientFactory amazonClientFactory, ObjectInformationBuilder objectInformationBuilder,
    IObjectDownloaderFactory objectDownloaderFactory, IStreamHelper streamHelper) : IObjectOperationsService
{
    public async Task<Stream> GetStream(DownloadObjectInformation downloadObjectInformation, string objectName, string storageId, CancellationToken cancellationToken = default)
    {
        var contentData = await objectDownloaderFactory.CreateObjectDownloader(downloadObjectInformation).DownloadObject(downloadObjectInformation, cancellationToken).ConfigureAwait(false);
        // The content data is disposed when this block ends, after it has been turned into the
        // returned stream, so only that stream outlives the call.
        await using (contentData.ConfigureAwait(false))
        {
            // Any status other than Success ends the call with that status in the message, before
            // any stream is created.
            if (contentData.ObjectContentDataStatus != ObjectContentDataStatus.Success)
            {
                throw new ObjectDownloadException($"Download of {objectName} from storage {storageId} failed: {contentData.ObjectContentDataStatus}");
            }
            return await streamHelper.CreateFromContentData(contentData, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<UploadObjectResult> Upload(ObjectUploadInformation objectUploadInformation, CancellationToken cancellationToken = default)
    {
        // Callers must pass the Amazon subtype; any other ObjectUploadInformation fails this cast
        // with InvalidCastException.
        var upload = (AmazonSdkObjectUploadInformation)objectUploadInformation;
        var storage = upload.AmazonSdkStorage;
        using var client = amazonClientFactory.CreateAmazonS3Client(storage.AmazonSdkStorageCredentials, cancellationToken);
        // S3 needs the length: a stream without one (the engine's sanitized file) is buffered first.
        var uploadStream = upload.UploadStream;
        // A seekable stream is sent as it is. Otherwise its whole content is copied into memory
        // and rewound to position 0, so the put reads it from the start.
        if (!uploadStream.CanSeek)
        {
            uploadStream = new MemoryStream();
            await upload.UploadStream.CopyToAsync(uploadStream, cancellationToken).ConfigureAwait(false);
            uploadStream.Position = 0;
        }
        try
        {
            // AutoCloseStream is false, so the SDK leaves the stream open after the put.
            var response = await client.PutObjectAsync(new PutObjectRequest
            {
                BucketName = storage.AmazonSdkStorageSource.BucketName,
                Key = upload.Key,
                InputStream = uploadStream,
                AutoCloseStream = false
            }, cancellationToken).ConfigureAwait(false);
            // The time comes from this host's UTC clock at completion, not from S3, and no storage
            // metadata is returned.
            return new UploadObjectResult(response.ETag, upload.Key, DateTime.UtcNow, null);
        }
        catch (AmazonS3Exception e)
        {
            throw new ObjectUploadException($"Upload of {upload.Key} to bucket {storage.AmazonSdkStorageSource.BucketName} failed", e);
        }
    }

    public async Task<RenameObjectResult> Rename(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, string newObjectName, CancellationToken cancellationToken = default)
    {
        var rename = objectInformationBuilder.CreateRenameObjectInformation(storage, accountMessage, objectMessage, newObjectName);
        using var client = amazonClientFactory.CreateAmazonS3Client(rename.Credentials, cancellationToken);
        try
        {
            // Source and destination share the bucket. The old key is deleted only after the copy
            // returns, so a failed copy leaves the object untouched, while a failed delete leaves
            // both keys and still throws.
            var copy = await client.CopyObjectAsync(rename.Source.BucketName, rename.Key, rename.Source.BucketName, rename.NewKey, cancellationToken).ConfigureAwait(false);
            await client.DeleteObjectAsync(rename.Source.BucketName, rename.Key, cancellationToken).ConfigureAwait(false);
            return new RenameObjectResult(copy.ETag, rename.NewKey, DateTime.UtcNow);
        }
        catch (AmazonS3Exception e)
        {
            throw new ObjectRenameException($"Rename of {rename.Key} to {rename.NewKey} failed", e);
        }
    }

    /// <summary>
    /// S3 answers a delete of a missing key with success, so the key is looked up first.
    /// </summary>
    public async Task Delete(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, CancellationToken cancellationToken = default)
    {
        var delete = objectInformationBuilder.CreateDeleteObjectInformation(storage, accountMessage, objectMessage);
        using var client = amazonClientFactory.CreateAmazonS3Client(delete.Credentials, cancellationToken);
        try
        {
            // A missing key makes this metadata lookup throw, so the delete is skipped and the
            // caller gets ObjectDeleteException carrying the status code.
            await client.GetObjectMetadataAsync(delete.Source.BucketName, delete.Key, cancellationToken).ConfigureAwait(false);
            await client.DeleteObjectAsync(delete.Source.BucketName, delete.Key, cancellationToken).ConfigureAwait(false);
        }
        catch (AmazonS3Exception e)
        {
            throw new ObjectDeleteException($"Delete of {delete.Key} from bucket {delete.Source.BucketName} failed: {e.StatusCode}", e);
        }
    }

    public async Task<IEnumerable<string>> DeleteEmptyFolders(FolderDeleteInformation folderDeleteInformation, CancellationToken cancellationToken = default)
    {
        var storage = AmazonSdkStorageMessage.From(folderDeleteInformation.Storage, folderDeleteInformation.Account);
        using var client = amazonClientFactory.CreateAmazonS3Client(storage.AmazonSdkStorageCredentials, cancellationToken);
        var deleted = new List<string>();
        foreach (var folder in folderDeleteInformation.FolderPaths)
        {
            // This yields exactly one trailing slash: "logs" and "logs//" both give "logs/".
            var prefix = folder.TrimEnd('/') + "/";
            // Two keys are enough to decide, because the folder marker itself plus one other key
            // prove the folder is not empty.
            var listing = await client.ListObjectsV2Async(new ListObjectsV2Request { BucketName = storage.AmazonSdkStorageSource.BucketName, Prefix = prefix, MaxKeys = 2 }, cancellationToken).ConfigureAwait(false);
            // Any key other than the marker means the folder has content, so it is skipped; a null
            // object list counts as empty.
            if ((listing.S3Objects ?? []).Any(o => o.Key != prefix)) continue;
            // Deletes the marker key. The folder's original string, not the normalized prefix, is
            // what gets reported.
            await client.DeleteObjectAsync(storage.AmazonSdkStorageSource.BucketName, prefix, cancellationToken).ConfigureAwait(false);
            deleted.Add(folder);
        }
        return deleted;
    }
}
