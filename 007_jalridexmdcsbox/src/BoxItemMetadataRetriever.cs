/*
 * Builds a request that reads every metadata instance attached to one Box file, for the
 * StorageApiRequest base, which receives the retry policy. Each instance comes back as a
 * string-keyed dictionary, so template fields and system fields sit side by side. Any failure is
 * rethrown as BoxMetadataClonerException naming the file ID, with the original as inner exception.
 */
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

/// <summary>
/// Reads every metadata instance on a file, each as a dictionary holding its "$" system keys.
/// </summary>
internal sealed class BoxItemMetadataRetriever :
    StorageApiRequest<BoxMetadataTemplateCollection<Dictionary<string, object>>>,
    IBoxItemMetadataRetriever
{
    private readonly IBoxClient _userClient;
    private readonly string _fileId;

    public BoxItemMetadataRetriever(IBoxClient userClient, string fileId, IAsyncPolicy asyncRetryPolicy)
        : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        // Both client and file ID are required; null throws at construction, before any request is
        // made.
        _fileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
    }

    protected override Func<Context, CancellationToken, Task<BoxMetadataTemplateCollection<Dictionary<string, object>>>> DoAction()
    {
        // The policy context and the cancellation token are ignored; the SDK call receives only
        // the file ID.
        return async (_, _) => await _userClient.MetadataManager
            .GetAllFileMetadataTemplatesAsync(_fileId)
            .ConfigureAwait(false);
    }

    protected override void HandleException(Exception exception)
    {
        throw new BoxMetadataClonerException($"Failed to retrieve metadata for file with ID {_fileId}.", exception);
    }

    protected override RequestContext GetContext() => new()
    {
        OperationKey = nameof(BoxItemMetadataRetriever),
        Data = $"Box file ID: {_fileId}"
    };
}
