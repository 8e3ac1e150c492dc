namespace jalridex.mdss.identity.service;

internal static class UserConstants
{
    /// <summary>
    /// The minimum password length. UserFailedPasswordMinChar repeats the number 12, so change both
    /// together.
    /// </summary>
    internal const int MinPasswordLength = 12;
}

internal static class UserExtensions
{
    /// <summary>A registered account that no administrator has activated yet (it has no role).</summary>
    public static bool IsNewUser(this User user) => user.Role == UserRole.None;
}
