/*
 * Builds a permanent-delete request for one trashed Box file, handed to the StorageApiRequest base
 * with its retry policy. Failures become BoxItemsRequestException naming the file ID.
 */
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

/// <summary>
/// Removes a file that is already in the trash for good; the result reports the SDK's flag.
/// </summary>
internal sealed class BoxItemPurger : StorageApiRequest<DeleteBoxItemResult>, IBoxItemPurger
{
    private readonly IBoxClient _userClient;
    private readonly string _fileId;

    public BoxItemPurger(IBoxClient userClient, string fileId, IAsyncPolicy asyncRetryPolicy) : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        _fileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
    }

    protected override Func<Context, CancellationToken, Task<DeleteBoxItemResult>> DoAction()
    {
        // IsDeleted carries the SDK's boolean unchanged; a false result is returned, not thrown.
        return async (_, _) => new DeleteBoxItemResult
        {
            IsDeleted = await _userClient.FilesManager.PurgeTrashedAsync(_fileId).ConfigureAwait(false)
        };
    }

    protected override void HandleException(Exception exception)
    {
        throw new BoxItemsRequestException($"Unable to purge file with id {_fileId}", exception);
    }

    protected override RequestContext GetContext() => new()
    {
        OperationKey = nameof(BoxItemPurger),
        Data = $"Box file ID: {_fileId}"
    };
}
