/*
 * Scan record carrying its ID, execution, type, states, priority, partition, tenant and
 * configuration. An extension builds a string pattern from its ID and execution ID.
 */
using jalridex.mdcs.common;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// Class containing all scan information
/// </summary>
[Serializable]
public class ScanMessage
{
    public required string Id { get; set; }
    public string? ExecutionId { get; set; }
    public ScanTypeMessage? ScanType { get; set; }
    public DiscoveryStateMessage? DiscoveryState { get; set; }
    public ScanningStateMessage? ScanningState { get; set; }
    public MessagePriority Priority { get; set; }
    public string? ScanPartition { get; set; }
    public string? TenantId { get; set; }

    /// <summary>
    /// Both serializers use "ScanConfigDto" on the wire, so payloads never carry the name
    /// ScanConfig.
    /// </summary>
    [JsonPropertyName("ScanConfigDto")]
    [Newtonsoft.Json.JsonProperty("ScanConfigDto")]
    public required ScanConfigMessage ScanConfig { get; set; }
}

public static class ScanMessageExtensions
{
    /// <summary>
    /// A null ExecutionId interpolates as empty: Id "a1" with no execution gives
    /// "Scan-a1-ExecutionId-".
    /// </summary>
    public static string GetDiscoveryScanPattern(this ScanMessage scan) => $"Scan-{scan.Id}-ExecutionId-{scan.ExecutionId}";
}
