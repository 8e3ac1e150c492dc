/*
 * Persisted user account with a role, a password hash and salt as byte arrays, and optional
 * security state kept as a nested document.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

public sealed class User
{
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string? Id { get; set; }
    public string? FullName { get; set; }
    public string UserName { get; set; }
    public byte[]? PasswordHash { get; set; }
    public byte[]? PasswordSalt { get; set; }
    public string? Email { get; set; }
    public UserRole Role { get; set; }
    public AccountSecurity? AccountSecurity { get; set; }
}

/// <summary>
/// Holds a login delay and the time of a failed login.
/// </summary>
public sealed class AccountSecurity
{
    public TimeSpan IncrementalDelay { get; set; }
    public DateTime FailedLoginDate { get; set; }
}
