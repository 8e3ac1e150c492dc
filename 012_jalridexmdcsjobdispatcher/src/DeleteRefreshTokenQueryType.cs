namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Which refresh tokens the identity service deletes; the values match the identity service's own.
/// </summary>
internal enum DeleteRefreshTokenQueryType
{
    ById = 0,
    ByUserId = 1,
    ByExpiredTokens = 2,
    ByTokenString = 3,
    MultipleSessions = 4
}
