using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Message to process remaining archive files
/// </summary>
public sealed class ProcessRemainingArchiveFilesEvent : EventBusInternalMessage
{
    /// <summary>
    /// Data id of the archive (object id)
    /// </summary>
    public required string DataId { get; init; }

    /// <summary>
    /// Scan result id the archive results belong to; kept together with DataId so the engine
    /// session below can be matched to one result.
    /// </summary>
    public required string ScanResultId { get; init; }

    /// <summary>
    /// Engine url
    /// </summary>
    public required string Url { get; init; }

    /// <summary>
    /// Engine API key
    /// </summary>
    public required string ApiKey { get; init; }

    /// <summary>
    /// Engine session cookie
    /// </summary>
    public required string SessionCookie { get; init; }

    /// <summary>
    /// Engine file id
    /// </summary>
    public required string FileId { get; init; }

    /// <summary>
    /// Engine scan id
    /// </summary>
    public required string ScanId { get; init; }
}
