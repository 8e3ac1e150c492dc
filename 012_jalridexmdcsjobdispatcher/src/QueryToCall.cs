/*
 * Query selector. GetById is 0 and the explicit 2 makes the rest run 2 through 5, so no member has
 * the value 1.
 */
namespace jalridex.mdcs.job.dispatcher;

internal enum QueryToCall
{
    GetById,
    IsOnlyLocalAdmin = 2,
    IsAnyUserInDb,
    GetBySsoId,
    GetLocalByUsernameOrEmail
}
