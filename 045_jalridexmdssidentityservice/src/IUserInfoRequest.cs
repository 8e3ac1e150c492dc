using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Fetches user info from the identity provider with an access token.
/// </summary>
public interface IUserInfoRequest
{
    /// <summary>
    /// Requests user info from the IDP.
    /// </summary>
    /// <param name="accessToken">The access token to use when requesting data from the IDP.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The user info response.</returns>
    public Task<Response> Execute(string accessToken, CancellationToken cancellationToken = default);
}
