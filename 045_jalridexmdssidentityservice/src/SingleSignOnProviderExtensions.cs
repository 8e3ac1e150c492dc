namespace jalridex.mdss.identity.service;

internal static class SingleSignOnProviderExtensions
{
    /// <summary>Azure AD puts the groups and names in the ID token; the other providers answer them from UserInfo.</summary>
    public static bool ShouldGetClaimsFromUserInfo(this SingleSignOnProvider provider) => provider != SingleSignOnProvider.Azure;

    /// <summary>The claim that holds the display name of the signed-in user.</summary>
    public static string GetNameClaimType(this SingleSignOnProvider provider) =>
        provider == SingleSignOnProvider.Adfs ? "unique_name" : "name";
}
