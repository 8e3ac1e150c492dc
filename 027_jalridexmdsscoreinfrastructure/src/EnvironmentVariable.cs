/*
 * Reads TOKEN_EXPIRY_TIME_HOURS once, in the static constructor, and exposes the result as
 * TokenExpiryHours. Changes to the variable after the class is first used are not picked up.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure;

[ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
public static class EnvironmentVariable
{
    private const string TokenExpiryHoursEnvName = "TOKEN_EXPIRY_TIME_HOURS";
    private const int DefaultExpiryHour = 1;
    private const int MaxTimeOfHours = 24;

    public static int TokenExpiryHours { get; }

    static EnvironmentVariable()
    {
        TokenExpiryHours = GetTokenExpiryHours();
    }

    private static int GetTokenExpiryHours()
    {
        var hourValue = Environment.GetEnvironmentVariable(TokenExpiryHoursEnvName);

        // An unset or non-integer value falls back to 1 hour.
        if (!int.TryParse(hourValue, out var tokenExpirationHour))
        {
            return DefaultExpiryHour;
        }

        // Caps the value at 24: a setting of 48 yields 24, while 8 stays 8.
        return tokenExpirationHour > MaxTimeOfHours ? MaxTimeOfHours : tokenExpirationHour;
    }
}
