using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Event to test ScanInstances
/// </summary>
[Serializable]
internal sealed class TestScanInstanceEvent : EventBusInternalMessage
{
    /// <summary>
    /// The scan instance URL to test
    /// </summary>
    public required string Url { get; init; }

    /// <summary>
    /// The rules to test
    /// </summary>
    public required IEnumerable<string> Rules { get; init; }

    /// <summary>
    /// The API key used for testing
    /// </summary>
    public string? ApiKey { get; init; }

    /// <summary>
    /// The User-Agent used for testing
    /// </summary>
    public string? UserAgent { get; init; }

    /// <summary>
    /// The timeout for HTTP requests
    /// </summary>
    public required TimeSpan Timeout { get; init; }

    /// <summary>
    /// Whether it's a cloud instance or not
    /// </summary>
    public bool IsCloudInstance { get; init; }
}
