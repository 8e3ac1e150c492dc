namespace jalridex.mdcs.azureblob;

/// <summary>
/// Provides a set of static properties for reading environment variables.
/// </summary>
internal static class EnvironmentVariable
{
    private const int DefaultPageSize = 100;
    private const int MaxPageSize = 5000;
    private const string BlobsPageSize = "AZURE_BLOBS_PAGE_SIZE";

    /// <summary>
    /// Retrieves the page size environment variable value for setting the page size of the Azure Storage SDK.
    /// </summary>
    public static int GetBlobsPageSizeEnv()
    {
        // Azure SDK Storage has a page size of 5000 and a default value of 100 to list/query Azure Blob Storage objects. Higher page sizes enhances API call performance.
        // SDK documentation: https://github.com/Azure/azure-sdk-for-net/blob/Azure.Storage.Blobs_12.19.1/sdk/storage/Azure.Storage.Blobs/src/BlobRestClient.cs#L3120
        // https://github.com/Azure/azure-sdk-for-net/blob/Azure.Storage.Blobs_12.19.1/sdk/storage/Azure.Storage.Blobs/src/BlobRestClient.cs#L3813
        string? pageSize = Environment.GetEnvironmentVariable(BlobsPageSize);
        // Unset, empty or whitespace values fall back to 100.
        if (string.IsNullOrWhiteSpace(pageSize))
        {
            return DefaultPageSize;
        }

        // Non-numeric values such as "abc" also fall back to 100.
        if (!int.TryParse(pageSize, out int blobsPageSizeInteger))
        {
            return DefaultPageSize;
        }

        // Values above 5000 are capped, so "8000" gives 5000; zero and negative values are passed
        // through unchanged.
        return blobsPageSizeInteger > MaxPageSize ? MaxPageSize : blobsPageSizeInteger;
    }
}
