using System.Text.Json;
using jalridex.mdcs.common;

namespace jalridex.mdss.ocm;

/// <summary>
/// Thrown when the CM10 REST API returns 403002 in errorCodes, signalling that this device was unmanaged in CM10.
/// </summary>
public sealed class Cm10DeviceUnmanagedException : Exception
{
    /// <summary>
    /// Lets callers react to an unmanaged device separately from ordinary HTTP errors.
    /// </summary>
    public Cm10DeviceUnmanagedException(string serverApi)
        : base($"CM10 reported device unmanaged (403002) for server: {serverApi}") { }
}

/// <summary>
/// Thrown when the REST API returns 401, meaning the agent token has expired or is invalid.
/// </summary>
public sealed class Cm10TokenExpiredException : Exception
{
    /// <summary>
    /// Lets callers tell an expired or invalid token apart from other failures, so they can refresh
    /// or re-enroll.
    /// </summary>
    public Cm10TokenExpiredException(string serverApi)
        : base($"CM10 token expired or invalid (401) for server: {serverApi}") { }
}

public static class Cm10CommandCode
{
    /// <summary>CM10: Get License command.</summary>
    public const int GetLicense = 803;
    /// <summary>CM10: Deactivate License command.</summary>
    public const int DeactivateLicense = 804;
}

public static class Cm10CommandStatus
{
    public const string Failed = "failed";
    public const string Succeeded = "succeeded";
}

/// <summary>
/// Health codes are sent as strings; 200 is the only operational value, and 500 to 504 rise in
/// severity.
/// </summary>
public static class Cm10HealthStatus
{
    public const string Operational = "200";
    public const string Unknown = "500";
    public const string MinorIssues = "501";
    public const string SignificantIssues = "502";
    public const string CriticalIssues = "503";
    public const string BlockerIssues = "504";
}

public static class Cm10ErrorCode
{
    /// <summary>
    /// CM10 REST API error code 403002: device has been unmanaged.
    /// </summary>
    public const int DeviceUnmanaged = 403002;
}
