/*
 * Compares a claim's type to a name with ordinal, case-sensitive equality.
 */
using System.Security.Claims;

namespace jalridex.mdss.singlesignon;

internal static class ClaimsHelper
{
    internal static bool HasClaimType(this Claim claim, string claimType) => string.Equals(claim.Type, claimType);
}
