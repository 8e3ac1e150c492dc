/*
 * Server info reply; CmVersion maps to cm_version under both System.Text.Json and Newtonsoft.Json.
 */
using System.Text.Json.Serialization;

namespace jalridex.mdss.ocm;

public sealed class Cm10InfoResponse
{
    [JsonPropertyName("cm_version")]
    [Newtonsoft.Json.JsonProperty("cm_version")]
    public string? CmVersion { get; init; }

    public string? Platform { get; init; }
}
