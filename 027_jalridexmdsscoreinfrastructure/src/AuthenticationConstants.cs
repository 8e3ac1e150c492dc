/*
 * Holds the local auth provider code and the claim name "AuthProvider".
 */
namespace jalridex.mdss.core.infrastructure;

public static class AuthenticationConstants
{
    public const string LocalAuthProvider = "99";
    public const string ClaimAuthProvider = "AuthProvider";
}
