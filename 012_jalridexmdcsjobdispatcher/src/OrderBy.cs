/*
 * Sort fields from Id to Role, numbered 0 through 4 in declaration order.
 */
namespace jalridex.mdcs.job.dispatcher;

public enum OrderBy
{
    Id,
    FullName,
    Username,
    Email,
    Role
}
