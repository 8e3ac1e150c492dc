using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Graph subscription request for one scan. Only ScanId is required; ClientId, MdssBaseUrl,
/// StorageSource and AccountId may be null. If ActionType is omitted, it falls back to the enum's
/// zero value.
/// </summary>
[Serializable]
internal sealed class GraphSubscriptionEvent : EventBusInternalMessage
{
    /// <summary>
    /// The MDSS client ID.
    /// </summary>
    public string? ClientId { get; set; }

    /// <summary>
    /// The base URL of the MDSS instance from which the request originated.
    /// </summary>
    public string? MdssBaseUrl { get; set; }

    /// <summary>
    /// The ID of the scan (used to query from graph db)
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// The storage source ID of the scan (used to query from graph db)
    /// </summary>
    public string? StorageSource { get; set; }

    /// <summary>
    /// The account ID of the scan (used to query from graph db)
    /// </summary>
    public string? AccountId { get; set; }

    /// <summary>
    /// The type of action to perform
    /// </summary>
    public GraphSubscriptionActionType ActionType { get; set; }
}
