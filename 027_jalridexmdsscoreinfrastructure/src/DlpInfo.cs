/*
 * DLP result with a numeric verdict and loosely typed Hits serialized through DlpInfoConverter.
 */
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure;

public sealed class DlpInfo
{
    [JsonConverter(typeof(DlpInfoConverter))]
    public object? Hits { get; set; }

    public long? Verdict { get; set; }
}
