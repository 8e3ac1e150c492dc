/*
 * Response payload for an SSO sign-in: the user's profile fields and role, the issued access and
 * refresh tokens with their expiry times, and an internally set user record.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

/// <inheritdoc />
[Serializable]
public sealed class AuthenticateSsoUserDto : RestResponse
{
    public string? FullName { get; set; }
    public string? Email { get; set; }
    public string? UserName { get; set; }
    public UserRole Role { get; set; }

    internal UserDto User { get; init; }
    public string UserId { get; set; }

    public string AccessToken { get; set; }

    public DateTime AccessTokenExpiryTime { get; set; }

    public string RefreshToken { get; set; }

    public DateTime RefreshTokenExpiryTime { get; set; }
}
