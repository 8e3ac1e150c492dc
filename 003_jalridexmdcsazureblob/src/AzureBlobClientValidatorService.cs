/*
 * Checks that Azure Blob clients can be used. The service-client check and the container-client
 * check each catch AuthenticationFailedException, log it with the account name through a shared
 * helper and rethrow it. The container check also uploads a small test blob with a fixed name,
 * passes it to the private read check, then deletes it. Any RequestFailedException along the way
 * is logged with its Azure error code and rethrown, so callers receive the original exception.
 */
using System.Text;
using Azure.Identity;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.common;

namespace jalridex.mdcs.azureblob
{
    public sealed class AzureBlobClientValidatorService : IAzureBlobClientValidatorService
    {
        public async Task ValidateBlobServiceClient(BlobServiceClient blobServiceClient, CancellationToken cancellationToken = default)
        {
            // A token that is already cancelled stops the check before any client call is made.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                blobServiceClient.GetBlobContainersAsync(cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Azure.Identity.AuthenticationFailedException e)
            {
                LogAuthenticationFailedError(blobServiceClient.AccountName, e);
                throw;
            }
        }

        public async Task ValidateBlobContainerClient(BlobContainerClient blobContainerClient, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                blobContainerClient.GetBlobsAsync(BlobTraits.Metadata, cancellationToken: cancellationToken).ConfigureAwait(false);

                // test writing a blob
                BlobClient testBlob = blobContainerClient.GetBlobClient("mdss-test-blob");
                await using MemoryStream testStream = new(Encoding.UTF8.GetBytes("mdss-test-blob"));
                await testBlob.UploadAsync(testStream, cancellationToken: cancellationToken).ConfigureAwait(false);

                // A RequestFailedException raised while reading is logged inside
                // ValidateBlobClient, then logged again by the container handler below as it
                // propagates.
                await ValidateBlobClient(testBlob, cancellationToken).ConfigureAwait(false);

                // delete the test blob
                await blobContainerClient.DeleteBlobAsync("mdss-test-blob", DeleteSnapshotsOption.IncludeSnapshots, cancellationToken: cancellationToken).ConfigureAwait(false);
            }
            catch (Azure.RequestFailedException blobE)
            {
                string errorMessage = $"Failed to validate blob container client {blobContainerClient.Name}: {blobE.ErrorCode}";
                ServiceLogger.LogException(LoggerName.AzureBlob, errorMessage, blobE, LogLevel.Error);
                throw;
            }
            catch (Azure.Identity.AuthenticationFailedException e)
            {
                LogAuthenticationFailedError(blobContainerClient.AccountName, e);
                throw;
            }
        }

        /// <summary>
        /// Shared by both public checks. The message names the account and the credential fields,
        /// while the exception itself goes to the logger separately.
        /// </summary>
        private static void LogAuthenticationFailedError(string accountName, Azure.Identity.AuthenticationFailedException ex)
        {
            string errorMessage = $"Failed to authenticate on blob service {accountName} using the provided Tenant ID, Client ID and Client Secret";
            ServiceLogger.LogException(LoggerName.AzureBlob, errorMessage, ex, LogLevel.Error);
        }

        private static async Task ValidateBlobClient(BlobBaseClient blobClient, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Opening the read stream is the whole check; the stream is disposed at once,
                // without reading any content.
                await using Stream stream = await blobClient.OpenReadAsync(cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Azure.RequestFailedException e)
            {
                string errorMessage = $"Failed to validate blob client {blobClient.Name}: {e.ErrorCode}";
                ServiceLogger.LogException(LoggerName.AzureBlob, errorMessage, e, LogLevel.Error);
                throw;
            }
        }
    }
}
