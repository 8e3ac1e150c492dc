using Box.V2.Models;
using jalridex.mdcs.box;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// Finds a file again by its id; a file that no longer exists (or is no file) gives null.
/// </summary>
internal sealed class SingleObjectRetriever : ISingleObjectRetriever
{
    private readonly IBoxItemsRequestsFactory _boxItemsRequestsFactory;

    public SingleObjectRetriever(IBoxItemsRequestsFactory boxItemsRequestsFactory)
    {
        _boxItemsRequestsFactory = boxItemsRequestsFactory ?? throw new ArgumentNullException(nameof(boxItemsRequestsFactory));
    }

    public async Task<BoxFile?> GetSingleObject(IBoxClient userClient, BoxStorageMessage storageMessage, string objectPath, string objectId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            return await _boxItemsRequestsFactory.RetrieveFile(userClient, objectId).Execute(cancellationToken).ConfigureAwait(false);
        }
        catch (BoxSdkRequestException)
        {
            return null;
        }
    }
}
