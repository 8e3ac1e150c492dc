namespace jalridex.mdss.singlesignon;

/// <summary>
/// Builds the requests sent to the identity provider of the stored SSO configuration.
/// </summary>
public interface IOpenIdConnectRequestsFactory
{
    Task<IRefreshAccessTokenRequest> CreateRefreshAccessTokenRequest(CancellationToken cancellationToken = default);
    Task<IUserInfoRequest> CreateUserInfoRequest(CancellationToken cancellationToken = default);
}
