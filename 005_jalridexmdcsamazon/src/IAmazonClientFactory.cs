using System.Threading;
using Amazon.S3;
using jalridex.mdcs.models;

namespace jalridex.mdcs.amazon
{
    /// <summary>
    /// Abstraction over S3 client creation so callers can substitute it in tests.
    /// </summary>
    public interface IAmazonClientFactory
    {
        /// <summary>
        /// Creates an AmazonS3Client instance using data from <see cref="StorageCredentials"/>.
        /// </summary>
        /// <param name="storageCredentials">Amazon credentials</param>
        /// <returns>An <see cref="AmazonS3Client"/> object containing the specified credentials.</returns>
        AmazonS3Client CreateAmazonS3Client(StorageCredentials storageCredentials, CancellationToken cancellationToken = default);
    }
}
