/*
 * Builds ready-to-run OpenID Connect request objects for a given SSO provider. Each factory method
 * sends the same mediator query for the provider's OpenID Connect configuration and throws
 * InvalidOperationException when none comes back. It then asks the endpoint retriever for the
 * needed endpoint on the configured authority, which costs one discovery-document fetch per call.
 * The refresh request also gets an AES helper, which it uses to decrypt the stored client secret.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

internal sealed class OpenIdConnectRequestsFactory(
    IHttpClientFactory restClientFactory,
    IManagedAesFactory managedAesFactory,
    IOpenIdConnectEndpointRetriever openIdConnectEndpointRetriever,
    IMediator mediator) : IOpenIdConnectRequestsFactory
{
    /// <summary>
    /// Dependencies are null-checked during field initialization, so a missing one fails when the
    /// factory is constructed rather than on first use.
    /// </summary>
    private readonly IHttpClientFactory _restClientFactory = restClientFactory ?? throw new ArgumentNullException(nameof(restClientFactory));
    private readonly IManagedAesFactory _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    private readonly IOpenIdConnectEndpointRetriever _openIdConnectEndpointRetriever = openIdConnectEndpointRetriever ?? throw new ArgumentNullException(nameof(openIdConnectEndpointRetriever));
    private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

    public async Task<IRefreshAccessTokenRequest> CreateRefreshAccessTokenRequest(SingleSignOnProvider ssoProvider,
        CancellationToken cancellationToken = default)
    {
        // An already-cancelled call throws here before any query or HTTP work is done.
        cancellationToken.ThrowIfCancellationRequested();

        var getSsoConfigResponse = await _mediator.Send(new GetSsoConfigQueryRequest
        {
            Provider = ssoProvider,
            SsoType = SingleSignOnType.OpenIdConnect,
            QueryToCall = SsoConfigQueryToCall.GetByFilter
        }, cancellationToken).ConfigureAwait(false);

        // A non-success result and a success with no config are both treated as no configuration.
        if (getSsoConfigResponse.Result != GetSsoConfigQueryResponse.ResultType.Success || getSsoConfigResponse.SsoConfig is null)
        {
            throw new InvalidOperationException("No SSO configuration found.");
        }

        // The token endpoint is resolved on every call from the authority's discovery document;
        // nothing is cached here.
        var endpoint = await _openIdConnectEndpointRetriever.GetEndpoint(
            getSsoConfigResponse.SsoConfig.Authority,
            OpenIdConnectEndpoint.TokenEndpoint,
            cancellationToken).ConfigureAwait(false);

        // Each request gets its own client, created from the factory under the basic client name.
        return new RefreshAccessTokenRequest(
            _restClientFactory.CreateClient(HttpClientName.BasicClient),
            _managedAesFactory.CreateManagedAes(),
            getSsoConfigResponse.SsoConfig,
            endpoint);
    }

    public async Task<IUserInfoRequest> CreateUserInfoRequest(SingleSignOnProvider ssoProvider,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var getSsoConfigResponse = await _mediator.Send(new GetSsoConfigQueryRequest
        {
            Provider = ssoProvider,
            SsoType = SingleSignOnType.OpenIdConnect,
            QueryToCall = SsoConfigQueryToCall.GetByFilter
        }, cancellationToken).ConfigureAwait(false);

        if (getSsoConfigResponse.Result != GetSsoConfigQueryResponse.ResultType.Success || getSsoConfigResponse.SsoConfig is null)
        {
            throw new InvalidOperationException("No SSO configuration found.");
        }

        var endpoint = await _openIdConnectEndpointRetriever.GetEndpoint(
            getSsoConfigResponse.SsoConfig.Authority,
            OpenIdConnectEndpoint.UserInfoEndpoint,
            cancellationToken).ConfigureAwait(false);

        // No AES helper is passed here, since the user-info call sends only the caller's access
        // token.
        return new UserInfoRequest(
            _restClientFactory.CreateClient(HttpClientName.BasicClient),
            getSsoConfigResponse.SsoConfig,
            endpoint);
    }
}
