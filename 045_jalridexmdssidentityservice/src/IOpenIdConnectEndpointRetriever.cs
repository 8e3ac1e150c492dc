/*
 * Resolves the address of a chosen OpenID Connect endpoint for an authority, asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

public interface IOpenIdConnectEndpointRetriever
{
    Task<string> GetEndpoint(string authority, OpenIdConnectEndpoint endpoint, CancellationToken cancellationToken = default);
}
