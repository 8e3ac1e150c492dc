/*
 * Declares the contract for getting a download link to one bucket object from supplied
 * credentials.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.amazon
{
    public interface IPresignedUrlService
    {
        Task<Uri> GeneratePreSignedUrl(AmazonSdkCredentialsMessage credentials, string bucketName, string key, CancellationToken cancellationToken = default);
    }
}
