/*
 * Three message-only exception types that tell failed upload, delete and rename operations apart
 * by type alone.
 */
namespace jalridex.mdcs.azureblob
{
    internal sealed class AzureBlobSdkUploadException(string message) : Exception(message);

    internal sealed class AzureBlobSdkDeleteException(string message) : Exception(message);

    internal sealed class AzureBlobSdkRenameException(string message) : Exception(message);
}
