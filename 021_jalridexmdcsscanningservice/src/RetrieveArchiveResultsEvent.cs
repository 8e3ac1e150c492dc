using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Message to retrieve archive results
/// </summary>
public sealed class RetrieveArchiveResultsEvent : EventBusInternalMessage
{
    /// <summary>
    /// Data id of the archive (object id)
    /// </summary>
    public required string DataId { get; init; }

    /// <summary>
    /// Scan result id the archive results are retrieved for, paired with DataId.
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
