/*
 * Adds no members, exposing exactly the three user lookups inherited from IGetUserQuery.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IUserAuditor : IGetUserQuery
    {
    }
}
