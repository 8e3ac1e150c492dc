using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

/// <summary>
/// Searches the user's files by the file name of the given path; the caller picks the match by
/// full path, because names are not unique.
/// </summary>
internal sealed class BoxFilesFinder : StorageApiRequest<IEnumerable<BoxItem>>, IBoxFilesFinder
{
    private readonly IBoxClient _userClient;
    private readonly string _filePath;

    public BoxFilesFinder(IBoxClient userClient, string filePath, IAsyncPolicy asyncRetryPolicy) : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
    }

    protected override Func<Context, CancellationToken, Task<IEnumerable<BoxItem>>> DoAction()
    {
        return async (_, _) => (await _userClient.SearchManager
            .QueryAsync(Path.GetFileName(_filePath), type: BoxConstants.BoxItemFileType)
            .ConfigureAwait(false)).Entries;
    }

    protected override void HandleException(Exception exception)
    {
        throw new BoxItemsRequestException("Unable to find file " + _filePath, exception);
    }

    protected override RequestContext GetContext() => new()
    {
        OperationKey = nameof(BoxFilesFinder),
        Data = "Box file path: " + _filePath
    };
}
