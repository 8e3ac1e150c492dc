using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Graph subscription request. Only ScanId is required; every other field may be left unset.
/// </summary>
[Serializable]
public sealed class GraphSubscriptionEvent : EventBusInternalMessage
{
    public string ClientId { get; set; }

    /// <summary>
    ///     Defines the base url for MDSS to be communicated to consumer.
    /// </summary>
    public string? MdssBaseUrl { get; set; }

    /// <summary>
    ///     Defines the scan id for which obeject notifiactions need to be generated.
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    ///     Defines the storage source for which notifications need to be encoded.
    /// </summary>
    public string StorageSource { get; set; }

    /// <summary>
    /// Nullable, so an account id may be absent.
    /// </summary>
    public string? AccountId { get; set; }

    /// <summary>
    /// Not required and not nullable, so if it is left unset it holds the enum's zero value.
    /// </summary>
    public GraphSubscriptionActionType ActionType { get; set; }
}
