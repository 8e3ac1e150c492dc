namespace jalridex.mdss.singlesignon;

public interface IOpenIdConnectEndpointRetriever
{
    /// <summary>
    /// Returns the value of the given property (e.g. "token_endpoint") of the authority's
    /// discovery document.
    /// </summary>
    Task<string> GetEndpoint(string authority, string jsonProperty, CancellationToken cancellationToken = default);
}
