/*
 * Helpers for splitting folder discovery into batches. They turn folder paths into one
 * StartDiscoveryEvent each, copy finish information with a new subfolder list, count batches of
 * 1000, and build cache section and key strings scoped to the scan ID and execution ID. A folder's
 * key embeds an MD5 hash of its path, while the root folder, meaning blank CurrentFolderDetails,
 * gets a fixed key.
 */
namespace jalridex.mdss.discovery;

using jalridex.mdcs.common;

public static class StorageDiscoveryAlgorithmHelper
{
    /// <summary>
    /// Divisor in GetNumberOfBatches; changing it changes the batch count for every caller.
    /// </summary>
    public const int FoldersBatchSize = 1000;

    public static IList<StartDiscoveryEvent> CreateDiscoveryEvents(ScanMessage scanMessage,
        IList<string> folders, MessagePriority messagePriority, StorageProtocolType storageProtocolType, string tenantId, string? scanPartition = null)
    {
        var messages = new List<StartDiscoveryEvent>();

        // Every event gets the same scan, priority, tenant and partition; a null ExecutionId
        // becomes an empty string here.
        messages.AddRange(folders.Select(folder => new StartDiscoveryEvent
        {
            ScanId = scanMessage.Id,
            DiscoveryInformation = new DirectoryDiscoveryInformation
            {
                DirectoryDetails = folder,
                ScanExecutionId = scanMessage.ExecutionId ?? string.Empty,
                StorageProtocolType = storageProtocolType,
                ScanPartition = scanPartition
            },
            MessagePriority = messagePriority,
            TenantId = tenantId
        }));
        
        return messages;
    }

    /// <summary>
    /// Builds finish information for one batch: the listed fields come from the original, except
    /// SubFolders, which becomes the given batch.
    /// </summary>
    public static DiscoveryRequestFinishedInformation CreateBatchInfo(DiscoveryRequestFinishedInformation original, 
        IList<string> folders)
    {
        return new DiscoveryRequestFinishedInformation
        {
            SubFolders = folders,
            CurrentFolderDetails = original.CurrentFolderDetails,
            Errors = original.Errors,
            Depth = original.Depth,
            DiscoveryRequestFinishedState = original.DiscoveryRequestFinishedState,
            EmptyFolderOrRoot = original.EmptyFolderOrRoot,
            FolderDiscoveredTime = original.FolderDiscoveredTime,
        };
    }

    public static (string cacheSection, string cacheKey) GetCacheSectionAndKey(ScanMessage scanMessage, DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, string cacheConstantKey)
    {
        var cacheSection = GetDiscoveryScanPattern(scanMessage);
        // Example: scan A, execution 7, blank folder and constant K give the section
        // Scan-A-ExecutionId-7 and the key Scan-A-ExecutionId-7-RootFolder-K.
        var cacheKey = string.IsNullOrWhiteSpace(discoveryRequestFinishedInformation.CurrentFolderDetails) 
            ? cacheSection + "-RootFolder-" + cacheConstantKey
            : GetDiscoveryKey(cacheConstantKey, scanMessage, discoveryRequestFinishedInformation.CurrentFolderDetails);

        return (cacheSection, cacheKey);
    }

    public static int GetNumberOfBatches(int numberOfFolders)
    {
        // Rounds up, so 2500 folders give 3 batches, 1000 give 1 and 0 give 0.
        return (int)Math.Ceiling((double)numberOfFolders/FoldersBatchSize);
    }

    private static string GetDiscoveryScanPattern(ScanMessage scanMessage)
    {
        // A null ExecutionId concatenates as empty, giving Scan-A-ExecutionId-.
        return "Scan-" + scanMessage.Id + "-ExecutionId-" + scanMessage.ExecutionId;
    }

    private static string GetDiscoveryKey(string suffix, ScanMessage scanMessage, string folderDetails)
    {
        return GetDiscoveryScanPattern(scanMessage) + "-HashFolder-" + HashingHelper.CreateHash(folderDetails, HashingAlgorithm.Md5) + "-" + suffix;
    }
}
