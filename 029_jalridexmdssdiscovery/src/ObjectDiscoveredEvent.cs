using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// Describes one object handed to scanning, with its pool and the retry count so far.
/// </summary>
[Serializable]
public sealed class ObjectDiscoveredEvent : EventBusInternalMessage
{
    public required string ObjectId { get; set; }
    /// <summary>
    /// Defaults to empty, so consumers can enumerate it without a null check.
    /// </summary>
    public IEnumerable<string> Passwords { get; set; } = [];
    public required DownloadObjectInformation DownloadObjectInformation { get; set; }
    public required int RetryCount { get; set; }

    /// <summary>
    /// ID of the pool that the <see cref="DownloadObjectInformation"/> belongs
    /// </summary>
    public required string ScanPoolId { get; set; }

    /// <summary>
    /// ID of the fail over pool that will be used on scanning if fail over is configured
    /// </summary>
    public string? FailOverScanPoolId { get; set; }

    /// <summary>
    /// Indicator that tells if the current pool is the <see cref="FailOverScanPoolId"/> when fail over is configured
    /// </summary>
    public required bool IsUsingFailOverPool { get; set; }
    
    /// <summary>
    /// This is not required, so it takes the enum default when the sender omits it.
    /// </summary>
    public ObjectType ObjectType { get; set; }
}
