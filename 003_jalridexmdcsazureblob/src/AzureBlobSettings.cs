namespace jalridex.mdcs.azureblob;

/// <summary>
/// Represents the settings for the Azure Blob service.
/// </summary>
public static class AzureBlobSettings
{
    /// <summary>
    /// 4 MB, which is 4194304 bytes.
    /// </summary>
    public const int BlobBlockSizeInBytes = 4 * 1024 * 1024; // 4 MB
    /// <summary>
    /// Page blob data is written in 512-byte pages.
    /// </summary>
    public const int BlobPageSizeInBytes = 512;
    /// <summary>
    /// The service treats -1 as an infinite lease; finite leases must be 15 to 60 seconds.
    /// </summary>
    public const int InfiniteLeaseDuration = -1;
    public const int OneMinuteLeaseDuration = 60;
    public const long UploadBlockBlobInOneOperationLimitInBytes = 30 * 1024 * 1024; //30 MB
    public const string ValidateTestContainerName = "mdss-test-container";
    public const string ValidateTestBlobName = "mdss-test-blob";

    /// <summary>
    /// This property is responsible for setting the page size of the Azure SDK. 
    /// Larger page sizes will improve the performance of the requests to Azure Blob Storage
    /// due to less HTTP requests being made to retrieve all the results. (Paginated response)
    /// </summary>
    public static readonly int ListResponsePageSize = EnvironmentVariable.GetBlobsPageSizeEnv();
}
