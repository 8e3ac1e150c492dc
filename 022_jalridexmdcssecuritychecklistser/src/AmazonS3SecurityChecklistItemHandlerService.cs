/*
 * Wraps the Amazon S3 SDK and an HTTP client to fetch the raw facts the checklist items are judged
 * on: listing, policy, ACL, versioning, logging, encryption, replication, lock configuration and
 * presigned object URLs. Each SDK method builds a new S3 client from the storage's converted
 * credentials and issues one request for the storage's bucket. The response is returned unchanged,
 * so any interpretation, and any handling of SDK exceptions, is left to callers. There is no
 * shared mutable state beyond the two injected factories.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.security.checklist.service
{
    internal sealed class AmazonS3SecurityChecklistItemHandlerService : IAmazonS3SecurityChecklistItemHandlerService
    {
        /// <summary>
        /// Every S3 call goes through this factory, with credentials converted per call, so a
        /// credential change on the storage takes effect on the next call.
        /// </summary>
        private readonly IAmazonClientFactory _amazonClientFactory;
        private readonly IRestClientFactory _restClientFactory;

        /// <summary>
        /// Caps the listing at 15 keys so that per-object checks, such as fetching presigned URLs,
        /// cost a bounded number of requests. For example, a folder holding 1,000 objects yields at
        /// most 15 keys in one response.
        /// </summary>
        private const int NumberOfObjectsToCheck = 15;

        public AmazonS3SecurityChecklistItemHandlerService(IAmazonClientFactory amazonClientFactory, IRestClientFactory restClientFactory)
        {
            // Null dependencies fail at construction rather than at the first check.
            _amazonClientFactory = amazonClientFactory ?? throw new ArgumentNullException(nameof(amazonClientFactory));
            _restClientFactory = restClientFactory ?? throw new ArgumentNullException(nameof(restClientFactory));
        }

        /// <summary>
        /// This is the only method here that explicitly rejects a missing bucket name, throwing
        /// with the parameter name "Source". The other methods rely on the null-forgiving operator,
        /// which only silences compiler warnings and adds no runtime check. Prefix limits the
        /// listing to keys under FolderLocation.
        /// </summary>
        public async Task<ListObjectsV2Response> ListAmazonS3Objects(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            return await _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).ListObjectsV2Async(new ListObjectsV2Request
                {
                    BucketName = storage.Source.BucketName ?? throw new ArgumentNullException(nameof(storage.Source)),
                    MaxKeys = NumberOfObjectsToCheck,
                    Prefix = storage.Source.FolderLocation
                },
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Cancellation is checked before any client or request is created, so an already-cancelled
        /// token throws here without touching the network.
        /// </summary>
        public async Task<HttpResponseMessage> GetS3ObjectViaHttp(string path, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var restClient = _restClientFactory.GetHttpClient(CertificateValidationType.None);
            var restRequest = new RestRequest(HttpMethod.Get, path);

            // ResponseHeadersRead is passed as the completion option, and the response is returned
            // undisposed, so the caller owns disposing it.
            return await restClient.SendAsync(restRequest, HttpCompletionOption.ResponseHeadersRead, null, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Presigned URLs are computed locally by the SDK from the credentials, so this method is
        /// synchronous. The token only reaches client creation. With shouldBeValid true, a URL
        /// signed at 10:00:00 UTC expires at 10:01:00. With false, the expiry equals the signing
        /// moment, so the URL has already lapsed when it is requested. useTls selects an https or
        /// http scheme for the same key.
        /// </summary>
        public string GetPreSignedUrl(AmazonS3Storage storage, S3Object s3Object, bool shouldBeValid = true, bool useTls = true, CancellationToken cancellationToken = default)
        {
            return _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).GetPreSignedURL(new GetPreSignedUrlRequest
            {
                BucketName = storage.Source.BucketName,
                Expires = shouldBeValid ? DateTime.UtcNow.AddMinutes(1) : DateTime.UtcNow,
                Protocol = useTls ? Amazon.S3.Protocol.HTTPS : Amazon.S3.Protocol.HTTP,
                Key = s3Object.Key
            });
        }

        public async Task<GetPublicAccessBlockResponse> GetBucketPublicAccessBlock(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            return await _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).GetPublicAccessBlockAsync(new GetPublicAccessBlockRequest
            {
                BucketName = storage.Source.BucketName!,
            }, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetBucketPolicyResponse> GetBucketPolicy(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            return await _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).GetBucketPolicyAsync(new GetBucketPolicyRequest
            {
                BucketName = storage.Source.BucketName!,
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// FolderLocation is passed as the object Key, so this reads the ACL of whatever the folder
        /// location names.
        /// </summary>
        public async Task<GetACLResponse> GetS3ObjectAccessControlList(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            return await _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).GetACLAsync(new GetACLRequest
            {
                BucketName = storage.Source.BucketName!,
                Key = storage.Source.FolderLocation
            }, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetBucketVersioningResponse> GetBucketVersion(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            return await _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).GetBucketVersioningAsync(new GetBucketVersioningRequest
            {
                BucketName = storage.Source.BucketName!
            }, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetBucketLoggingResponse> GetBucketAccessLogging(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            return await _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).GetBucketLoggingAsync(new GetBucketLoggingRequest
            {
                BucketName = storage.Source.BucketName!
            }, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetBucketEncryptionResponse> GetBucketServerSideEncryption(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            return await _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).GetBucketEncryptionAsync(new GetBucketEncryptionRequest
            {
                BucketName = storage.Source.BucketName!
            }, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetBucketReplicationResponse> GetBucketReplication(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            return await _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).GetBucketReplicationAsync(new GetBucketReplicationRequest
            {
                BucketName = storage.Source.BucketName!
            }, cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetObjectLockConfigurationResponse> GetBucketLockConfiguration(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            return await _amazonClientFactory.CreateAmazonS3Client(StorageCredentialsToAmazonSdkCredentialsMessage.Convert(storage.StorageCredentials), cancellationToken).GetObjectLockConfigurationAsync(new GetObjectLockConfigurationRequest
            {
                BucketName = storage.Source.BucketName!
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
