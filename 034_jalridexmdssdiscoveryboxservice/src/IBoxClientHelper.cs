/*
 * Gets a Box client acting as one user, along with that user, and can rebuild the client for the
 * same storage and user id.
 */
using Box.V2.Models;
using jalridex.mdcs.box;

namespace jalridex.mdss.discovery.box.service;

internal interface IBoxClientHelper
{
    Task<(IBoxClient UserClient, BoxUser User)> GetUserClientAndUser(BoxStorageMessage storageMessage, string userId, CancellationToken cancellationToken = default);

    Task<IBoxClient> RefreshUserClient(BoxStorageMessage storageMessage, string userId, CancellationToken cancellationToken = default);
}
