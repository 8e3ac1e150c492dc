/*
 * Scan configuration holding optional real-time settings, serialized under the same property name.
 */
using System.Text.Json.Serialization;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class ScanConfigMessage
{
    [JsonPropertyName("RealTimeScanConfig")]
    public RealTimeScanConfigMessage? RealTimeScanConfig { get; set; }
}
