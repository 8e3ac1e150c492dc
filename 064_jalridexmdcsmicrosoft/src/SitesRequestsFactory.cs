/*
 * Builds Microsoft Graph requests that list every site the credentials can find or fetch one site
 * by id. Each public overload only chooses how the credentials arrive, as a StorageCredentials
 * object or a serialized string. Both kinds turn them into a client factory through Client and
 * pass it to a private builder, which wraps the Graph call in Request under a readable operation
 * label.
 */
using jalridex.mdcs.models;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

public sealed class SitesRequestsFactory : GraphRequestsFactoryBase, ISitesRequestsFactory
{
    public SitesRequestsFactory(IGraphServiceClientFactory graphServiceClientFactory, IGraphApiRetryPolicyFactory graphApiRetryPolicyFactory)
        : base(graphServiceClientFactory, graphApiRetryPolicyFactory)
    {
    }

    public IGraphApiRequest<IEnumerable<Site>> GetSites(StorageCredentials storageCredentials) => GetSites(Client(storageCredentials));

    public IGraphApiRequest<IEnumerable<Site>> GetSites(string serializedCredentials) => GetSites(Client(serializedCredentials));

    public IGraphApiRequest<Site?> GetSiteById(string siteId, StorageCredentials storageCredentials) => GetSiteById(Client(storageCredentials), siteId);

    public IGraphApiRequest<Site?> GetSiteById(string siteId, string serializedCredentials) => GetSiteById(Client(serializedCredentials), siteId);

    private IGraphApiRequest<IEnumerable<Site>> GetSites(Func<GraphServiceClient> client) =>
        Request(client, "GetSites", async (graphClient, token) =>
        {
            var page = await graphClient.Sites.GetAsync(c => c.QueryParameters.Search = "*", token).ConfigureAwait(false);
            // The first page goes to AllPages together with the client and token, and the request
            // returns whatever AllPages produces, not just the first response.
            return await AllPages<Site, SiteCollectionResponse>(graphClient, page, token).ConfigureAwait(false);
        });

    /// <summary>
    /// The id is part of the operation label. The single-site call is wrapped in OrIfNotFound with
    /// null as its second argument, matching the nullable Site result.
    /// </summary>
    private IGraphApiRequest<Site?> GetSiteById(Func<GraphServiceClient> client, string siteId) =>
        Request(client, $"GetSiteById ({siteId})", (graphClient, token) =>
            OrIfNotFound(graphClient.Sites[siteId].GetAsync(cancellationToken: token), null));
}
