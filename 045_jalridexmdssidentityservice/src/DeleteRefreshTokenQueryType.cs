/*
 * Selects which refresh tokens a delete request targets, with fixed integer values.
 */
namespace jalridex.mdss.identity.service;

internal enum DeleteRefreshTokenQueryType
{
    ById = 0,
    ByUserId = 1,
    ByExpiredTokens = 2,
    ByTokenString = 3,
    MultipleSessions = 4
}
