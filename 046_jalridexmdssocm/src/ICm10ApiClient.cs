namespace jalridex.mdss.ocm;

/// <summary>
/// Client for the CM10 REST API.
/// </summary>
public interface ICm10ApiClient
{
    /// <summary>
    /// All methods take the agent token per call, so the implementation holds no token state
    /// between calls.
    /// </summary>
    Task<Cm10InfoResponse> GetInfoAsync(string serverApi, string agentToken, CancellationToken ct);

    Task<Cm10EnrollResponse> EnrollAsync(string serverApi, Cm10EnrollRequest request, CancellationToken ct);

    Task UnenrollAsync(string serverApi, string agentToken, CancellationToken ct);

    Task<Cm10TokenRefreshResponse> RefreshTokenAsync(string serverApi, string agentToken, CancellationToken ct);

    Task<Cm10HeartbeatResponse> SendHeartbeatAsync(string serverApi, string agentToken, string confHash, string vconfHash, CancellationToken ct);

    Task<Cm10GeneralConfig> GetGeneralConfigAsync(string serverApi, string agentToken, CancellationToken ct);

    Task<Cm10VConfResponse> GetVConfAsync(string serverApi, string agentToken, string confHash, CancellationToken ct);

    Task<OcmConfigs> GetSlotConfigAsync(string serverApi, string agentToken, string slotName, CancellationToken ct);

    /// <summary>
    /// Sends the current hash with the update; the returned string may be null.
    /// </summary>
    Task<string?> PutSlotConfigAsync(string serverApi, string agentToken, string slotName, OcmConfigs config, string currentHash, CancellationToken ct);

    /// <summary>
    /// Checks whether a vPack with the given version is already present on this device,
    /// meaning the upload step can be skipped.
    /// </summary>
    Task<bool> CheckVPackExistsAsync(string serverApi, string agentToken, string vpackVersion, CancellationToken ct);

    /// <summary>
    /// Uploads the local vPack zip and yml to CM10.
    /// </summary>
    Task UploadVPackAsync(string serverApi, string agentToken, CancellationToken ct);

    Task PutInstanceInfoAsync(string serverApi, string agentToken, Cm10InstanceInfo info, CancellationToken ct);

    Task PostHealthAsync(string serverApi, string agentToken, Cm10HealthRequest health, CancellationToken ct);

    /// <summary>
    /// Returns null when no license is available, rather than an empty pair.
    /// </summary>
    Task<(string Content, string Hash)?> GetLicenseAsync(string serverApi, string agentToken, CancellationToken ct);

    Task PutLicenseAsync(string serverApi, string agentToken, string content, string hash, CancellationToken ct);

    Task DeleteLicenseAsync(string serverApi, string agentToken, CancellationToken ct);

    Task<List<Cm10Command>> GetCommandsAsync(string serverApi, string agentToken, CancellationToken ct);

    /// <summary>
    /// Acknowledges the given commands.
    /// </summary>
    Task AckCommandsAsync(string serverApi, string agentToken, IEnumerable<string> commandIds, CancellationToken ct);

    Task PutCommandResultAsync(string serverApi, string agentToken, string commandId, Cm10CommandResult result, CancellationToken ct);
}
