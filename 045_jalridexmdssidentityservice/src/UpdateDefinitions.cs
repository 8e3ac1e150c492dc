/*
 * Builds reusable EF Core set-property expressions that the repository Update methods apply as
 * bulk updates, so callers change only the named columns of a user, auth token or API key row.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.identity.service;

internal static class UserUpdateDefinitions
{
    public static Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> Role(UserRole role) =>
        s => s.SetProperty(u => u.Role, role);

    public static Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> Email(string email) =>
        s => s.SetProperty(u => u.Email, email);

    public static Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> FullName(string fullName) =>
        s => s.SetProperty(u => u.FullName, fullName);

    /// <summary>
    /// Sets the delay and the failure time in one update, so the lockout window that the two define
    /// together is never half-written.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> AccountSecurity(TimeSpan incrementalLoginDelay, DateTime failedLoginDate) =>
        s => s.SetProperty(u => u.IncrementalLoginDelay, incrementalLoginDelay).SetProperty(u => u.FailedLoginDate, failedLoginDate);
}

internal static class AuthTokenUpdateDefinitions
{
    public static Expression<Func<SetPropertyCalls<AuthToken>, SetPropertyCalls<AuthToken>>> ExpirationTime(DateTime expires) =>
        s => s.SetProperty(t => t.Expires, expires);
}

internal static class ApiKeyUpdateDefinitions
{
    public static Expression<Func<SetPropertyCalls<ApiKey>, SetPropertyCalls<ApiKey>>> Value(string value) =>
        s => s.SetProperty(k => k.Value, value);
}
