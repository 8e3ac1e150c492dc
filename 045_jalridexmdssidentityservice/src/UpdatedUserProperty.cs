/*
 * Names which user property an update changed.
 */
namespace jalridex.mdss.identity.service;

internal enum UpdatedUserProperty
{
    FullName,
    Password,
    Email,
    Role,
    AccountSecurity
}
