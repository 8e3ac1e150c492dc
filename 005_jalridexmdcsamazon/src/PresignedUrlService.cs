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
            // Checked once before any work, so a token cancelled later still lets the URL be
            // produced.
            cancellationToken.ThrowIfCancellationRequested();
            var request = new GetPreSignedUrlRequest()
            {
                BucketName = bucketName,
                Key = key,
                Expires = DateTime.UtcNow.AddDays(3d),
                Verb = HttpVerb.GET
            };
            // Signing happens locally without a network call; Task.FromResult only wraps the
            // synchronous result.
            return await Task.FromResult(new Uri(_amazonClientFactory.CreateAmazonS3Client(credentials, cancellationToken).GetPreSignedURL(request)));
        }
    }
}
