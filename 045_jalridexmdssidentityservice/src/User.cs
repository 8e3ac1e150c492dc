using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Represents a user entity in the system.
/// </summary>
/// <remarks>
/// This class is marked as internal and sealed to prevent inheritance and restrict access.
/// It is serializable and contains properties for user identification, authentication, and metadata.
/// </remarks>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class User : IAuditable, IMultiTenant
{
    /// <summary>
    /// Primary key of the users table, and the principal key that UserTour.UserId refers to.
    /// </summary>
    public required string Id { get; init; }
    public required string FullName { get; init; }
    public required string UserName { get; init; }
    /// <summary>
    /// Null when the account has no stored password, for example a single sign-on user; hash, salt
    /// and algorithm are kept together.
    /// </summary>
    public byte[]? PasswordHash { get; set; }
    public byte[]? PasswordSalt { get; set; }
    public PasswordHashAlgorithm? PasswordHashAlgorithm { get; set; }
    public required string Email { get; init; }
    public UserRole Role { get; init; }
    /// <summary>
    /// Stored as a PostgreSQL interval and defaults to zero when the insert leaves it unset.
    /// </summary>
    public TimeSpan IncrementalLoginDelay { get; init; }
    /// <summary>
    /// Defaults to DateTime.MinValue, which marks that no failed login has been recorded.
    /// </summary>
    public DateTime FailedLoginDate { get; init; }
    public string? SsoUserId { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
    /// <summary>
    /// Starts as an empty list so callers can add tours without a null check.
    /// </summary>
    public ICollection<UserTour> UserTours { get; init; } = new List<UserTour>();
    public ICollection<ApiKey> ApiKeys { get; init; } = new List<ApiKey>();
}
