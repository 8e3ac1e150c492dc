/*
 * Contract for the CM8 server calls: enroll, license download, detach and app info. The file also
 * holds two of the reply types these calls return.
 */
namespace jalridex.mdss.ocm;

public interface ICm8ApiClient
{
    Task<Cm8EnrollResponse> EnrollAsync(EnrollParameters parameters, string deploymentId, string mdssVersion, CancellationToken cancellationToken);
    Task<string> DownloadLicenseAsync(MdssAppInfoResponse appInfo, CancellationToken cancellationToken);
    Task DetachAsync(string serverApi, string apiKey, string deploymentId, CancellationToken cancellationToken);
    Task<MdssAppInfoResponse> GetMdssAppInfoAsync(string serverApi, string apiKey, CancellationToken cancellationToken);
}

/// <summary>
/// ApiKey must be set on every enroll reply; Version may be absent.
/// </summary>
public sealed class Cm8EnrollResponse
{
    public required string ApiKey { get; init; }

    public string? Version { get; init; }
}

/// <summary>
/// ServerApi, LicenseUrl and Platform are required, while GroupId and ApiKey are optional.
/// DownloadLicenseAsync takes this object as its input.
/// </summary>
public sealed class MdssAppInfoResponse
{
    public required string ServerApi { get; init; }

    public required string LicenseUrl { get; init; }

    public required string Platform { get; init; }

    public string? GroupId { get; init; }

    public string? ApiKey { get; init; }
}
