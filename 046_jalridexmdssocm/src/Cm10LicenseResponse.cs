/*
 * License reply with content, hash, an expired flag, an expiry time as a string and a license id.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10LicenseResponse
{
    public string? Content { get; init; }

    public string? Hash { get; init; }

    public bool Expired { get; init; }

    public string? ExpiresAt { get; init; }

    public string? LicenseId { get; init; }
}
