/*
 * Names the kinds of user list queries a caller can request.
 */
namespace jalridex.mdss.identity.service;

public enum UsersQueryType
{
    TenantActiveUsers,
    NewUsers,
    AllActiveUsers,
    GetAllWithRole
}
