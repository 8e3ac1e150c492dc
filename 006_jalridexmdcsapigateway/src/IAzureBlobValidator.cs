/*
 * Asynchronously tests whether a named blob exists in a named Azure container and returns a
 * validation result.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.azureblob;

namespace jalridex.mdcs.api.gateway
{
    internal interface IAzureBlobValidator
    {
        Task<AzureBlobFileValidationResult> TestIfBlobExists(string blobName, string containerName, CancellationToken cancellationToken = default);
    }
}
