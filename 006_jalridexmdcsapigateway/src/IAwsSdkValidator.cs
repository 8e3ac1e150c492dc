/*
 * Asynchronously tests whether a file path exists in S3 and returns a validation result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface IAwsSdkValidator
    {
        Task<AmazonS3FileValidationResult> TestIfFileExists(string filePath, CancellationToken cancellationToken = default);
    }

}
