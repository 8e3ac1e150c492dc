/*
 * Names the user queries a caller can choose between.
 */
namespace jalridex.mdss.identity.service;

internal enum QueryToCall
{
    GetById,
    GetByUsernameOrEmail,
    IsOnlyLocalAdmin,
    IsAnyUserInDb,
    GetBySsoId,
    GetLocalByUsernameOrEmail
}
