/*
 * Fetches a Box file's information by ID as a StorageApiRequest that receives the retry policy,
 * using the given user's client.
 */
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

internal sealed class BoxSingleObjectRetriever : StorageApiRequest<BoxFile>, IBoxSingleObjectRetriever
{
    private readonly IBoxClient _userClient;
    private readonly string _itemId;

    public BoxSingleObjectRetriever(IBoxClient userClient, string itemId, IAsyncPolicy asyncRetryPolicy)
        : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        _itemId = itemId ?? throw new ArgumentNullException(nameof(itemId));
    }

    protected override Func<Context, CancellationToken, Task<BoxFile>> DoAction()
    {
        return async(_, cancellationToken) =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            return await _userClient.FilesManager
                .GetInformationAsync(_itemId)
                .ConfigureAwait(false);
        };
    }

    /// <summary>
    /// Any exception handed in is rethrown as BoxItemsRequestException carrying the ID, with the
    /// original as its inner exception.
    /// </summary>
    protected override void HandleException(Exception exception) =>
        throw new BoxItemsRequestException("Unable to find object with ID " + _itemId, exception);

    /// <summary>
    /// Example: for ID 42 the Data string reads "Box item ID: 42".
    /// </summary>
    protected override RequestContext GetContext() => new()
    {
        OperationKey = nameof(BoxSingleObjectRetriever),
        Data = "Box item ID: " + _itemId
    };
}
