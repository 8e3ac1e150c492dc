/*
 * Names the ways refresh tokens can be queried.
 */
namespace jalridex.mdss.identity.service;

internal enum RefreshTokensQueryType
{
    ByTokenString,
    AllExpiredByUserId,
    ByDecryptedTokenString
};
