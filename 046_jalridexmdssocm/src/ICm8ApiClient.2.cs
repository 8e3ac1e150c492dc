namespace jalridex.mdss.ocm;

/// <summary>
/// Methods returning a new API key yield null when none was issued or the call failed; callers must
/// keep the previous key in that case.
/// </summary>
public interface ICm8ApiClient
{
    Task<Cm8EnrollResponse?> ConvertRegCodeAsync(string serverApi, string regCode, string deploymentId, CancellationToken ct);

    Task DetachAsync(string serverApi, string apiKey, string deploymentId, CancellationToken ct);

    /// <summary>
    /// Fetches the ETag working hash for one config via HEAD.
    /// </summary>
    Task<(string? ETag, string? NewApiKey)> HeadConfigHashAsync(
        string serverApi, string apiKey, string deploymentId, int configNumber, CancellationToken ct);

    /// <summary>
    /// Fetches one config via <c>GET /config</c>, parses into a typed <see cref="OcmConfigs"/>, and returns the new API key.
    /// </summary>
    Task<(OcmConfigs? Config, string? NewApiKey)> GetConfigAsync(
        string serverApi, string apiKey, string deploymentId, int configNumber, CancellationToken ct);

    /// <summary>
    /// Sends an updated config to the server via <c>PUT /config</c> and returns the new API key.
    /// </summary>
    Task<string?> PutConfigAsync(
        string serverApi, string apiKey, string deploymentId, int configNumber, OcmConfigs config, CancellationToken ct);

    /// <summary>
    /// Checks whether a vPack is present on CM8 and returns its version and the new API key.
    /// </summary>
    Task<(bool Exists, string? Version, string? NewApiKey)> CheckVPackVersionAsync(
        string serverApi, string apiKey, string deploymentId, CancellationToken ct);

    /// <summary>
    /// Uploads the local vPack zip and yml to CM8 and returns the new API key.
    /// </summary>
    Task<string?> UploadVPackAsync(string serverApi, string apiKey, string deploymentId, CancellationToken ct);

    /// <summary>
    /// Posts the OCM config push status to CM8 (all added configs pending or all applied successfully) and returns the new API key.
    /// </summary>
    Task<string?> PostStatusAsync(
        string serverApi, string apiKey, string deploymentId, bool allConfigsPushed, IEnumerable<string> configPaths, CancellationToken ct);

    /// <summary>
    /// Posts MDSS health status to CM8 (health code and status messages) and returns the new API key.
    /// </summary>
    Task<string?> PostHealthAsync(
        string serverApi, string apiKey, string deploymentId, int healthCode, string[] statusMessages, CancellationToken ct);

    /// <summary>
    /// Reports license status to CM8 using the CM8 license API format and returns the new API key.
    /// </summary>
    Task<string?> PutLicenseStatusAsync(
        string serverApi, string apiKey, string deploymentId, bool isValid, string licenseContent, CancellationToken ct);
}

/// <summary>
/// Result of a CM8 enrollment. Only the API key is always present.
/// </summary>
public sealed class Cm8EnrollResponse
{
    public required string ApiKey { get; init; }

    public string? Version { get; init; }
}
