/*
 * Fetches one Box file with a user client by path and id, or null.
 */
using Box.V2.Models;
using jalridex.mdcs.box;

namespace jalridex.mdss.discovery.box.service;

internal interface ISingleObjectRetriever
{
    Task<BoxFile?> GetSingleObject(IBoxClient userClient, BoxStorageMessage storageMessage, string objectPath, string objectId, CancellationToken cancellationToken = default);
}
