namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// One Graph webhook subscription and delta link of a real-time scan, kept as a JSON list in the scan's
/// AdditionalProperties so that they can be renewed and deleted later.
/// </summary>
[Serializable]
internal sealed class GraphSubscriptionCacheItem
{
    public string ScanId { get; set; }
    public string SubscriptionUrl { get; set; }
    public string SubscriptionId { get; set; }
    public string AccountId { get; set; }
    public string SiteId { get; set; }
    public string ListId { get; set; }
    public string? DeltaLink { get; set; }
    public DateTime SubscriptionExpiryUtc { get; set; }
    public DateTime DeltaLinkExpiryUtc { get; set; }
}
