/*
 * Configuration hash reply; HashesDif is a list of slot/hash pairs and maps to hashes_dif under
 * both JSON libraries.
 */
using System.Text.Json.Serialization;

namespace jalridex.mdss.ocm;

public sealed class Cm10VConfResponse
{
    public string? Hash { get; init; }

    [JsonPropertyName("hashes_dif")]
    [Newtonsoft.Json.JsonProperty("hashes_dif")]
    public IEnumerable<Cm10SlotHash>? HashesDif { get; init; }
}

public sealed class Cm10SlotHash
{
    public string? Slot { get; init; }

    public string? Hash { get; init; }
}
