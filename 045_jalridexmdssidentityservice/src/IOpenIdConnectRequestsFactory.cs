/*
 * Builds OpenID Connect request objects for token refresh and user info, each created
 * asynchronously from an SSO provider.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

internal interface IOpenIdConnectRequestsFactory
{
    Task<IRefreshAccessTokenRequest> CreateRefreshAccessTokenRequest(SingleSignOnProvider ssoProvider,
        CancellationToken cancellationToken = default);
    Task<IUserInfoRequest> CreateUserInfoRequest(SingleSignOnProvider ssoProvider, CancellationToken cancellationToken = default);
}
