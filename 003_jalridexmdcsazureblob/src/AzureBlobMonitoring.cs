using jalridex.mdcs.common;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Counts the number of requests to Azure Blob Storage and logs them.
/// </summary>
public static class AzureBlobMonitoring
{
    /// <summary>
    /// The counters are static, so they are shared by every caller in the process and only reset
    /// when the process restarts.
    /// </summary>
    private static long _readRequests;
    private static long _downloadRequests;
    private static long _uploadRequests;
    private static long _authRequests;
    
    private const string PrefixDelimiter = "////////////////////////////////////////";
    private const string SuffixDelimiter = @"\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\";
    
    /// <summary>
    /// Represents the method used to count authentication requests in the Azure Blob Storage service.
    /// </summary>
    internal static void CountAuthenticationRequestsDebugOnly()
    {
        // The counter is read and then incremented without synchronisation, so concurrent callers
        // may log the same number; the first call logs 0.
        ServiceLogger.Log(LoggerName.MonitorAzureBlob, $"{Environment.NewLine} {PrefixDelimiter} Authentication: {_authRequests++} {SuffixDelimiter} {Environment.NewLine}", LogLevel.Debug);
    }

    /// <summary>
    /// Counts the number of DownloadBlob requests made to Azure Blob service in debug mode only.
    /// </summary>
    internal static void CountDownloadBlobDebugOnly()
    {
        // Post-increment logs the count before this request, so the first download logs 0.
        ServiceLogger.Log(LoggerName.MonitorAzureBlob, $"{Environment.NewLine} {PrefixDelimiter} DownloadBlob: {_downloadRequests++} {SuffixDelimiter} {Environment.NewLine}", LogLevel.Debug);
    }

    /// <summary>
    /// Counts the number of UploadBlob requests made to Azure Blob service in debug mode only.
    /// </summary>
    internal static void CountUploadBlobsDebugOnly()
    {
        // Post-increment logs the count before this request, so the first upload logs 0.
        ServiceLogger.Log(LoggerName.MonitorAzureBlob, $"{Environment.NewLine} {PrefixDelimiter} UploadBlob: {_uploadRequests++} {SuffixDelimiter} {Environment.NewLine}", LogLevel.Debug);
    }

    /// <summary>
    /// Counts the number of list blobs requests to an Azure blob container.
    /// </summary>
    public static void CountListBlobsFromContainer()
    {
        // Only list calls are counted here; the delimiters make these debug lines easy to spot in
        // a busy log.
        ServiceLogger.Log(LoggerName.MonitorAzureBlob, $"{Environment.NewLine} {PrefixDelimiter} ListBlobsFromContainer: {_readRequests++} {SuffixDelimiter} {Environment.NewLine}", LogLevel.Debug);
    }
}
