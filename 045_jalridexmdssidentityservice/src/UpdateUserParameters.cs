/*
 * Carries the fields of a user update request; UpdateUserDataParameters takes a read-only snapshot
 * of them for validation and update.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Parameters")]
[Serializable]
public sealed class UpdateUserParameters
{
    public string? UserId { get; set; }
    public string? UserName { get; set; }
    public string? FullName { get; set; }
    public string? Email { get; set; }
    public UserRole? Role { get; set; }
    public string? CurrentPassword { get; set; }
    public string? NewPassword { get; set; }
    /// <summary>
    /// IncrementalLoginDelay and FailedLoginDate are the same pair that LoginDelayHandler writes to
    /// lock an account after failed logins.
    /// </summary>
    public TimeSpan? IncrementalLoginDelay { get; set; }
    public DateTime? FailedLoginDate { get; set; }
}

/// <summary>The account-data part of an update request (name, email, password, login delay).</summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Parameters")]
public sealed class UpdateUserDataParameters(UpdateUserParameters parameters)
{
    /// <summary>
    /// Values are copied once at construction and exposed get-only, so later changes to the source
    /// object are not seen; UserName is the one field not carried over.
    /// </summary>
    public string? UserId { get; } = parameters.UserId;
    public string? FullName { get; } = parameters.FullName;
    public string? Email { get; } = parameters.Email;
    public UserRole? Role { get; } = parameters.Role;
    public string? CurrentPassword { get; } = parameters.CurrentPassword;
    public string? NewPassword { get; } = parameters.NewPassword;
    public TimeSpan? IncrementalLoginDelay { get; } = parameters.IncrementalLoginDelay;
    public DateTime? FailedLoginDate { get; } = parameters.FailedLoginDate;
}
