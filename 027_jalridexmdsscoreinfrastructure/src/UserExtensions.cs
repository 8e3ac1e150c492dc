/*
 * Builds a display string of the user's full name followed by the user name in parentheses.
 */
namespace jalridex.mdss.core.infrastructure
{
    internal static class UserExtensions
    {
        internal static string GetNiceName(this UserDto user)
        {
            return $"{user.FullName} ({user.UserName})";
        }
    }
}
