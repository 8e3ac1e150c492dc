namespace jalridex.mdss.identity.service;

internal static class UserConstants
{
    /// <summary>
    /// The minimum password length. UserFailedPasswordMinChar repeats the number 12, so change both
    /// together.
    /// </summary>
    internal const int MinPasswordLength = 12;
}
