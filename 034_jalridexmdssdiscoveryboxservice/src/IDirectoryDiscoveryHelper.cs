/*
 * Resolves the Box folder id for given directory details, using a client and the storage.
 */
using jalridex.mdcs.box;

namespace jalridex.mdss.discovery.box.service;

internal interface IDirectoryDiscoveryHelper
{
    Task<string> GetFolderId(IBoxClient boxClient, BoxStorageMessage storageMessage, BoxDirectoryDetails boxDirectoryDetails, CancellationToken cancellationToken = default);
}
