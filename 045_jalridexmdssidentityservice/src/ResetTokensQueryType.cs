/*
 * Names the reset token queries; lookup by secure token is the only one.
 */
namespace jalridex.mdss.identity.service;

internal enum ResetTokensQueryType
{
    BySecureToken
};
