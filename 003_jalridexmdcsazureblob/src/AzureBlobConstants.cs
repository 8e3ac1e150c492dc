/*
 * Holds the SAS resource value that PresignedUrlService sets on its BlobSasBuilder.
 */
namespace jalridex.mdcs.azureblob
{
    internal static class AzureBlobConstants
    {
        internal const string BlobSasBuilderResource = "b";
    }
}
