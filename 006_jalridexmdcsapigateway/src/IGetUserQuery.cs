/*
 * Looks up users three ways: from the current HttpContext, by user id, or by one input string
 * matched as username or email. Each lookup is asynchronous and returns a User.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IGetUserQuery
    {
        Task<User> GetFromHttpContext(HttpContext httpContext, CancellationToken cancellationToken = default);

        Task<User> GetUserById(string userId, CancellationToken cancellationToken = default);

        Task<User> GetUserByUsernameOrEmailQuery(string input, CancellationToken cancellationToken = default);
    }

}
