/*
 * Builds a GET download link for one bucket object, signed by an S3 client that the injected
 * factory creates on each call and valid for three days from the call.
 */
using System;
using System.Threading;
using Amazon.S3;
using Amazon.S3.Model;
using System.Threading.Tasks;

namespace jalridex.mdcs.amazon
{
    public sealed class PresignedUrlService : IPresignedUrlService
    {
        private readonly IAmazonClientFactory _amazonClientFactory;
        public PresignedUrlService(IAmazonClientFactory amazonClientFactory)
        {
            _amazonClientFactory = amazonClientFactory ?? throw new ArgumentNullException(nameof(amazonClientFactory));
        }

        public async Task<Uri> GeneratePreSignedUrl(AmazonSdkCredentialsMessage credentials, string bucketName, string key, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked only before signing; the token then goes to the factory, not
            // to the signing call.
            cancellationToken.ThrowIfCancellationRequested();
            // Expiry is absolute UTC time, so a link made now expires 72 hours later whatever the
            // server's local time zone.
            var request = new GetPreSignedUrlRequest()
            {
                BucketName = bucketName,
                Key = key,
                Expires = DateTime.UtcNow.AddDays(3d),
                Verb = HttpVerb.GET
            };
            var client = _amazonClientFactory.CreateAmazonS3Client(credentials, cancellationToken);
            // The SDK signs https links unless told otherwise; a plain-http service URL (an S3-compatible
            // storage) only answers http.
            if (client.Config.ServiceURL?.StartsWith("http://", StringComparison.OrdinalIgnoreCase) == true)
            {
                request.Protocol = Protocol.HTTP;
            }

            // Signing runs synchronously; Task.FromResult only wraps the finished URL to satisfy
            // the async contract.
            return await Task.FromResult(new Uri(client.GetPreSignedURL(request)));
        }
    }
}
