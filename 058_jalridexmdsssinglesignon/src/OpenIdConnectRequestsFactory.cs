/*
 * Builds the request objects used to refresh an access token and to fetch user information. Both
 * Create methods follow the same path: read the first stored SSO configuration, resolve the
 * matching endpoint from the authority's discovery document, then construct the request with a
 * fresh REST client, a fresh AES instance, the configuration and that endpoint. Nothing is cached,
 * so every call reads the configuration store and the discovery document again.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdss.singlesignon;

public sealed class OpenIdConnectRequestsFactory : IOpenIdConnectRequestsFactory
{
    private readonly IRestClientFactory _restClientFactory;
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IOpenIdConnectEndpointRetriever _openIdConnectEndpointRetriever;
    private readonly ISsoConfigProvider _ssoConfigProvider;

    public OpenIdConnectRequestsFactory(IRestClientFactory restClientFactory, IManagedAesFactory managedAesFactory, IOpenIdConnectEndpointRetriever openIdConnectEndpointRetriever, ISsoConfigProvider ssoConfigProvider)
    {
        _restClientFactory = restClientFactory ?? throw new ArgumentNullException(nameof(restClientFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _openIdConnectEndpointRetriever = openIdConnectEndpointRetriever ?? throw new ArgumentNullException(nameof(openIdConnectEndpointRetriever));
        _ssoConfigProvider = ssoConfigProvider ?? throw new ArgumentNullException(nameof(ssoConfigProvider));
    }

    public async Task<IRefreshAccessTokenRequest> CreateRefreshAccessTokenRequest(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var ssoConfig = await _ssoConfigProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        // token_endpoint is the discovery property holding the token URL used by the refresh
        // request.
        var endpoint = await _openIdConnectEndpointRetriever.GetEndpoint(ssoConfig.Authority, "token_endpoint", cancellationToken).ConfigureAwait(false);
        // The AES instance comes from the same factory that UpdateSsoConfigCommandHandler uses to
        // encrypt the stored client secret.
        return new RefreshAccessTokenRequest(_restClientFactory.GetHttpClient(CertificateValidationType.SaveCertificate), _managedAesFactory.CreateManagedAes(), ssoConfig, endpoint);
    }

    public async Task<IUserInfoRequest> CreateUserInfoRequest(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var ssoConfig = await _ssoConfigProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        // userinfo_endpoint is the discovery property holding the user-info URL.
        var endpoint = await _openIdConnectEndpointRetriever.GetEndpoint(ssoConfig.Authority, "userinfo_endpoint", cancellationToken).ConfigureAwait(false);
        return new UserInfoRequest(_restClientFactory.GetHttpClient(CertificateValidationType.SaveCertificate), _managedAesFactory.CreateManagedAes(), ssoConfig, endpoint);
    }
}
