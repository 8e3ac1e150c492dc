/*
 * Lets controllers identify the caller. One helper reads the name-identifier claim of the request
 * principal; the other resolves a full User from the HTTP context through the query factory.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class ControllerExtensions
    {
        public static string GetCurrentUserId(this ControllerBase controller)
        {
            // Returns null when the principal has no such claim.
            return controller.HttpContext.User.FindFirstValue(ClaimTypes.NameIdentifier);
        }

        public static async Task<User> GetRequestUser(this ControllerBase controller, IQueryFactory queryFactory, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var requestUser = await queryFactory.GetUserQueryFactory()
                .CreateGetUserQuery()
                .GetFromHttpContext(controller.HttpContext, cancellationToken).ConfigureAwait(false);

            return requestUser;
        }
    }
}
