/*
 * SSO logout response whose only own member is an internal user record.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

/// <inheritdoc />
[Serializable]
public sealed class LogoutSsoUserDto : RestResponse
{
    internal UserDto User { get; init; }
}
