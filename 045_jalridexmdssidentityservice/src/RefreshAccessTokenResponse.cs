/*
 * Token-endpoint reply mapped from the OAuth JSON field names; ExpiresIn is nullable so a missing
 * expires_in deserializes as null.
 */
using System.Text.Json.Serialization;

using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

[Serializable]
public sealed class RefreshAccessTokenResponse : Response
{
    [JsonPropertyName("access_token")] public string AccessToken { get; set; }

    [JsonPropertyName("refresh_token")] public string RefreshToken { get; set; }

    [JsonPropertyName("id_token")] public string IdToken { get; set; }

    [JsonPropertyName("expires_in")] public int? ExpiresIn { get; set; }
}
