using Box.V2.Models;
using jalridex.mdcs.box;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// Finds a file again by its id; a file that no longer exists (or is no file) gives null.
/// </summary>
internal sealed class SingleObjectRetriever : ISingleObjectRetriever
{
    private readonly IBoxRequestsFactory _boxRequestsFactory;

    public SingleObjectRetriever(IBoxRequestsFactory boxRequestsFactory)
    {
        _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
    }

    public async Task<BoxFile?> GetSingleObject(IBoxClient userClient, BoxStorageMessage storageMessage, string objectPath, string objectId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            return await _boxRequestsFactory.CreateBoxItemsRequests().GetBoxItemById(userClient, objectId, cancellationToken).ConfigureAwait(false) as BoxFile;
        }
        catch (BoxSdkRequestException)
        {
            return null;
        }
    }
}
