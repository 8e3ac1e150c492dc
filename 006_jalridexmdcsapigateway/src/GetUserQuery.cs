/*
 * Resolves application users through the user provider: from the name-identifier claim of the
 * current HTTP request, by id, or by a string that may be either a user name or an email.
 */
using System.Security.Claims;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetUserQuery : IGetUserQuery
{
    private readonly IUserProvider _userProvider;

    public GetUserQuery(
        IUserProvider userProvider)
    {
        _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
    }

    public async Task<User> GetFromHttpContext(HttpContext httpContext, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (httpContext is null)
        {
            throw new ArgumentNullException(nameof(httpContext));
        }

        var claimsPrincipal = httpContext.User;
        if (claimsPrincipal is null)
        {
            throw new Exception("Unable to retrieve claims principal from context");
        }

        // The claim value is used as the user id. A missing principal, claim or user each ends in
        // a plain Exception rather than a null return.
        var nameIdentifier = claimsPrincipal.FindFirstValue(ClaimTypes.NameIdentifier);
        if (nameIdentifier is null)
        {
            throw new Exception("Unable to retrieve nameIdentifier from context");
        }

        var user = await GetUserById(nameIdentifier, cancellationToken).ConfigureAwait(false);
        return user ?? throw new Exception("Unable to retrieve application user");
    }

    public async Task<User> GetUserById(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // There is no null check here; whatever the provider returns, including null, is passed
        // through.
        return await _userProvider.GetById(userId, cancellationToken).ConfigureAwait(false);
    }

    public async Task<User?> GetUserByUsernameOrEmailQuery(string input, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var user = await _userProvider.GetByUserName(input, cancellationToken).ConfigureAwait(false);
        // The user name is tried first, so the email lookup runs only when no user has that name;
        // null means neither matched.
        return user ?? await _userProvider.GetByEmail(input, cancellationToken).ConfigureAwait(false);
    }
}
