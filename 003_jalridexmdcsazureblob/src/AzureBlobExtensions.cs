using Azure;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Provides extension methods for working with Azure Blob Storage.
/// </summary>
internal static class AzureBlobExtensions
{
    // Azure SDK and the Storage Exceptions do not contain the same error codes.
    // Sometimes an unsuccessful request to Azure SDK might not contain an error code.
    // SDK error codes:  https://learn.microsoft.com/en-us/rest/api/storageservices/common-rest-api-error-codes
    // Storage error codes: https://learn.microsoft.com/en-us/rest/api/storageservices/blob-service-error-codes 
    private const string BlobNotFound = "BlobNotFound";

    /// <summary>
    /// Asynchronously checks if the blob exists.
    /// </summary>
    /// <param name="blockBlobClient">The blob client</param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a boolean value indicating whether the blob exists.</returns>
    internal static async Task<bool> BlobExists(this BlobBaseClient blockBlobClient, CancellationToken cancellationToken)
    {
        return (await blockBlobClient.ExistsAsync(cancellationToken).ConfigureAwait(false));
    }

    /// <summary>
    /// Asynchronously checks if the blob is leased.
    /// </summary>
    /// <param name="blockBlobClient">The blob client</param>
    /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
    /// <returns>A Task that represents the asynchronous operation. The task result contains a boolean value indicating
    /// whether the blob is leased.</returns>
    internal static async Task<bool> BlobIsLeased(this BlobBaseClient blockBlobClient, CancellationToken cancellationToken)
    {
        // Checks cancellation before any network call is made.
        cancellationToken.ThrowIfCancellationRequested();
      
        try
        {
            BlobProperties? blobProperties = await GetBlobProperties(blockBlobClient, cancellationToken).ConfigureAwait(false);

            // A lease in the Breaking state still blocks writes, so it counts as leased alongside
            // Leased.
            return blobProperties.LeaseState == LeaseState.Leased || blobProperties.LeaseState == LeaseState.Breaking;
        }
        catch (RequestFailedException exception)
        {
            // A missing blob cannot hold a lease, so it reports false; any other storage error is
            // rethrown to the caller.
            if (exception.ErrorCode == BlobNotFound)
            {
                return false;
            }
            
            throw;
        }
    }

    /// <summary>
    /// Deletes the blob with the specified blob client and cancellation token, only if it already exists.
    /// </summary>
    /// <param name="blobClient">The blob client to delete</param>
    /// <param name="cancellationToken">The cancellation token to stop the operation</param>
    internal static async Task DeleteBlobIfAlreadyExists(this BlobBaseClient blobClient, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The lease check runs first, so a blob leased by someone else fails the upload instead of
        // being deleted.
        if (await BlobIsLeased(blobClient, cancellationToken).ConfigureAwait(false))
        {
            throw new FileUploadException($"Cannot upload object {blobClient.Name} to container {blobClient.BlobContainerName} in " +
                                          "Azure Blob Storage Account " + blobClient.AccountName +
                                          " because an object with same name already exists and it's leased");
        }

        // The existence check comes after the lease check, so a missing blob returns here with
        // nothing to delete.
        if (!await BlobExists(blobClient, cancellationToken).ConfigureAwait(false))
        {
            // this blob shouldn't be leased either.
            return;
        }

        // Taking our own lease before deleting stops another writer from acquiring the blob
        // between the checks and the delete.
        BlobLeaseClient blobLeaseClient = blobClient.GetBlobLeaseClient();

        // The lease for blobs cannot be less than 15 seconds and more than a minute.
        // Setting it to -1 for an infinite lease.
        await blobLeaseClient.AcquireAsync(TimeSpan.FromSeconds(AzureBlobSettings.InfiniteLeaseDuration), cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // Passing our lease id is what allows the delete to go through on a blob that now holds
        // our lease.
        BlobRequestConditions blobRequestConditions = new()
        {
            LeaseId = blobLeaseClient.LeaseId
        };

        // Snapshots are deleted together with the blob; the service rejects deleting a blob that
        // still has snapshots unless they are included.
        try
        {
            await blobClient.DeleteAsync(DeleteSnapshotsOption.IncludeSnapshots, blobRequestConditions, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // The blob is still there, so our lease is released before the error goes to the caller.
            await blobLeaseClient.ReleaseAsync(cancellationToken: CancellationToken.None).ConfigureAwait(false);
            throw;
        }
    }

    private static async Task<BlobProperties> GetBlobProperties(BlobBaseClient blobBaseClient, CancellationToken cancellationToken = default)
    {
        Response<BlobProperties>? response =
            await blobBaseClient.GetPropertiesAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        return response;
    }
}
