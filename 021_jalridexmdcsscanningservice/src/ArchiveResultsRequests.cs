namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Fetch the scan results of an archive's extracted files from the scanning engine.
/// </summary>
internal sealed class RetrieveArchiveResultsRequest : INotification
{
    public required string DataId { get; init; }
    public required string ScanResultId { get; init; }
    public required string Url { get; init; }
    public required string ApiKey { get; init; }
    public string? SessionCookie { get; init; }
    public required string FileId { get; init; }
    public required string ScanId { get; init; }
}

/// <summary>
/// Store the results of the archive files that were still left after the last fetch.
/// </summary>
internal sealed class ProcessRemainingArchiveFilesRequest : INotification
{
    public required string DataId { get; init; }
    public required string ScanResultId { get; init; }
    public required string Url { get; init; }
    public required string ApiKey { get; init; }
    public string? SessionCookie { get; init; }
    public required string FileId { get; init; }
    public required string ScanId { get; init; }
}
