/*
 * Defines data contracts and a path helper for Azure Blob Storage access, and produces read-only,
 * time-limited links to single blobs. The injected factory turns a credentials message, a
 * container and a blob name into a BlobClient. PresignedUrlService climbs from that client to its
 * service client and requests a user delegation key covering the link's lifetime. It then signs a
 * blob SAS with that key and attaches it to the blob's URI.
 */
using System.Runtime.Serialization;
using Azure.Core;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.models;
using BlobType = Azure.Storage.Blobs.Models.BlobType;

namespace jalridex.mdcs.azureblob
{
    public static class AzureBlobHelpers
    {
        /// <summary>
        /// Removes the first occurrence of the container name plus the one character after it, if any,
        /// usually the separator; for "data/a/b.txt" and "data" this gives "a/b.txt". The match may
        /// sit anywhere in the path, not only at the start. Paths without the name come back
        /// unchanged.
        /// </summary>
        public static string? RemoveContainerFromPath(string path, string containerName)
        {
            // The ordinal match is located three times with the same result. Math.Min keeps the
            // removal inside the string when the name ends the path: "a/data" with "data" finds
            // index 2, removes min(5, 4) = 4 characters and returns "a/".
            return path.IndexOf(containerName, StringComparison.Ordinal) != -1
                ? path.Remove(path.IndexOf(containerName, StringComparison.Ordinal),
                    Math.Min(containerName.Length + 1, path.Length - path.IndexOf(containerName, StringComparison.Ordinal)))
                : path;
        }
    }

    [DataContract]
    public sealed class AzureBlobCredentialsMessage
    {
        [DataMember]
        public string? TenantId { get; set; }

        [DataMember]
        public string? ClientId { get; set;}

        [DataMember]
        public string? ClientSecret { get; set; }

        [DataMember]
        public string? StorageAccount { get; set; }

        /// <summary>
        /// Copies the four fields one to one into a new AzureBlobCredentials, and null values stay
        /// null.
        /// </summary>
        public AzureBlobCredentials ToAzureBlobCredentials() => new()
        {
            TenantId = TenantId, ClientId = ClientId, ClientSecret = ClientSecret, StorageAccount = StorageAccount
        };
    }

    [DataContract]
    public sealed class AzureBlobSourceMessage
    {
        [DataMember]
        public string? Container { get; set; }
    }

    [DataContract]
    public sealed class AzureBlobObjectStorageMetadata
    {
        /// <summary>
        /// The constructor writes this fixed protocol code into every instance, and the public
        /// setter can replace it afterwards.
        /// </summary>
        private const int AzureBlobProtocolType = 4;

        public AzureBlobObjectStorageMetadata(BlobType blobType)
        {
            BlobType = blobType;
            StorageProtocolType = AzureBlobProtocolType;
        }

        [DataMember] public BlobType BlobType { get; set; }

        [DataMember] public int StorageProtocolType { get; set; }
    }

    public sealed class PresignedUrlService(IAzureBlobClientFactory azureBlobClientFactory) : IPresignedUrlService
    {
        /// <summary>
        /// Fails at construction on a null factory, so GeneratePreSignedUrl uses it without a
        /// check.
        /// </summary>
        private readonly IAzureBlobClientFactory _azureBlobClientFactory =
            azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
        
        public async Task<Uri?> GeneratePreSignedUrl(string blobName, AzureBlobCredentialsMessage credentials,
            string? container, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked once up front; after that only the delegation key request
            // observes the token.
            cancellationToken.ThrowIfCancellationRequested();
            var startsOn = DateTimeOffset.UtcNow;
            // Despite its name, this is an absolute point three days after startsOn. It serves as
            // both the delegation key's expiry and the SAS expiry, so the link cannot outlive the
            // key.
            var expiryDuration = startsOn.AddDays(3);
            var blobClient = _azureBlobClientFactory.GetBlobClient(credentials, container, blobName);
            var serviceClient = blobClient.GetParentBlobContainerClient().GetParentBlobServiceClient();

            // A user delegation key signs the link with the caller's identity instead of an
            // account key; it is valid from now (given, as azurite requires the start).
            var userDelegationKey =
                await serviceClient.GetUserDelegationKeyAsync(startsOn, expiryDuration, cancellationToken)
                    .ConfigureAwait(false);
            // The SAS covers this one blob with read permission only; the delegation key and
            // account name then sign it into query parameters.
            var sasBuilder = new global::Azure.Storage.Sas.BlobSasBuilder()
            {
                BlobContainerName = blobClient.BlobContainerName,
                BlobName = blobClient.Name,
                Resource = AzureBlobConstants.BlobSasBuilderResource,
                ExpiresOn = expiryDuration
            };
            sasBuilder.SetPermissions(global::Azure.Storage.Sas.BlobSasPermissions.Read);
            // BlobUriBuilder splits the blob URI and attaches the SAS as its query, so the
            // returned URI carries the signature itself.
            var blobUriBuilder = new BlobUriBuilder(blobClient.Uri)
            {
                Sas = sasBuilder.ToSasQueryParameters(userDelegationKey, serviceClient.AccountName)
            };
            var uri = blobUriBuilder.ToUri();
            return uri;
        }
    }
}
