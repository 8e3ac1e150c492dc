using jalridex.mdcs.models;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

public interface ISitesRequestsFactory
{
    /// <summary>Every SharePoint site the credentials can see.</summary>
    IGraphApiRequest<IEnumerable<Site>> GetSites(StorageCredentials storageCredentials);
    IGraphApiRequest<IEnumerable<Site>> GetSites(string serializedCredentials);

    /// <summary>Null when there is no such site.</summary>
    IGraphApiRequest<Site?> GetSiteById(string siteId, StorageCredentials storageCredentials);
    IGraphApiRequest<Site?> GetSiteById(string siteId, string serializedCredentials);
}
