/*
 * Contracts for checking a storage against a security checklist. A validator is created for each
 * storage and checklist pair and runs the verification. For Amazon S3, one item handler is created
 * per checklist item title and tests a storage to produce a status. The handlers' bucket and
 * object queries go through one S3 service interface, and a calculator turns a checklist into a
 * numeric score.
 */
using Amazon.S3.Model;
using jalridex.mdcs.models;

namespace jalridex.mdcs.security.checklist.service
{
    public interface ISecurityChecklistService
    {
        /// <summary>
        /// Synchronous, taking the token that governs the work it starts.
        /// </summary>
        void OnStarted(CancellationToken cancellationToken);
    }

    public interface IStorageSecurityChecklistValidatorFactory
    {
        IStorageSecurityChecklistValidator CreateStorageSecurityChecklistValidator(Storage storage, SecurityChecklist securityChecklist);
    }

    public interface IStorageSecurityChecklistValidator
    {
        /// <summary>
        /// Returns no value; the result of the check is not part of this signature.
        /// </summary>
        Task VerifySecurityChecklist(CancellationToken cancellationToken = default);
    }

    public interface ISecurityChecklistScoreCalculator
    {
        double GetScore(SecurityChecklist securityChecklist);
    }

    public interface IAmazonS3SecurityChecklistItemHandlerFactory
    {
        IAmazonS3SecurityChecklistItemHandler CreateAmazonS3SecurityChecklistItemHandler(SecurityChecklistItemTitle amazonS3SecurityChecklistItemTitle);
    }

    public interface IAmazonS3SecurityChecklistItemHandler
    {
        /// <summary>
        /// Produces one status for a single checklist item on one S3 storage.
        /// </summary>
        Task<SecurityChecklistItemStatus> TestSecurityChecklistItem(AmazonS3Storage storage, CancellationToken cancellationToken = default);
    }

    public interface IAmazonS3SecurityChecklistItemHandlerService
    {
        Task<ListObjectsV2Response> ListAmazonS3Objects(AmazonS3Storage storage, CancellationToken cancellationToken = default);
        /// <summary>
        /// Requests an object by path over plain HTTP rather than through the S3 client, returning
        /// the raw response.
        /// </summary>
        Task<HttpResponseMessage> GetS3ObjectViaHttp(string path, CancellationToken cancellationToken);
        /// <summary>
        /// The flags let a caller ask for a URL that should not be valid or that does not use TLS.
        /// </summary>
        string GetPreSignedUrl(AmazonS3Storage storage, S3Object s3Object, bool shouldBeValid = true, bool useTls = true, CancellationToken cancellationToken = default);
        Task<GetPublicAccessBlockResponse> GetBucketPublicAccessBlock(AmazonS3Storage storage, CancellationToken cancellationToken = default);
        Task<GetBucketPolicyResponse> GetBucketPolicy(AmazonS3Storage storage, CancellationToken cancellationToken = default);
        Task<GetACLResponse> GetS3ObjectAccessControlList(AmazonS3Storage storage, CancellationToken cancellationToken = default);
        Task<GetBucketVersioningResponse> GetBucketVersion(AmazonS3Storage storage, CancellationToken cancellationToken = default);
        Task<GetBucketLoggingResponse> GetBucketAccessLogging(AmazonS3Storage storage, CancellationToken cancellationToken = default);
        Task<GetBucketEncryptionResponse> GetBucketServerSideEncryption(AmazonS3Storage storage, CancellationToken cancellationToken = default);
        Task<GetBucketReplicationResponse> GetBucketReplication(AmazonS3Storage storage, CancellationToken cancellationToken = default);
        Task<GetObjectLockConfigurationResponse> GetBucketLockConfiguration(AmazonS3Storage storage, CancellationToken cancellationToken = default);
    }
}
