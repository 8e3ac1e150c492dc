using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace jalridex.mdss.singlesignon;

/// <summary>
/// The OAuth token response; named for both System.Text.Json and Newtonsoft (002's JsonParser).
/// </summary>
[Serializable]
public sealed class RefreshAccessTokenResponse : Response
{
    [JsonPropertyName("access_token"), JsonProperty("access_token")] public string AccessToken { get; set; }

    [JsonPropertyName("refresh_token"), JsonProperty("refresh_token")] public string RefreshToken { get; set; }

    [JsonPropertyName("id_token"), JsonProperty("id_token")] public string IdToken { get; set; }

    /// <summary>
    /// Lifetime in seconds, null when the provider does not send it.
    /// </summary>
    [JsonPropertyName("expires_in"), JsonProperty("expires_in")] public int? ExpiresIn { get; set; }
}
