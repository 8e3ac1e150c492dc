/*
 * Builds an upload request for one stream into a Box folder, for the StorageApiRequest base with
 * its retry policy. DoAction picks the upload mode from the stream's length, HandleException
 * separates name conflicts from other failures, and the context records the file name and parent
 * folder. The stream is supplied by the caller and is never disposed here.
 */
using Box.V2.Exceptions;
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

/// <summary>
/// Uploads a file into the request's parent folder: a single request up to 20 MB, an upload
/// session above that. A name already taken in the folder surfaces as BoxFileAlreadyExistsException.
/// </summary>
internal sealed class BoxItemUploader : StorageApiRequest<BoxFile>, IBoxItemUploader
{
    private readonly IBoxClient _userClient;
    private readonly BoxFileRequest _uploadFileRequest;
    private readonly Stream _uploadStream;

    public BoxItemUploader(IBoxClient userClient, BoxFileRequest uploadFileRequest, Stream uploadStream,
        IAsyncPolicy asyncRetryPolicy) : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        _uploadFileRequest = uploadFileRequest ?? throw new ArgumentNullException(nameof(uploadFileRequest));
        _uploadStream = uploadStream ?? throw new ArgumentNullException(nameof(uploadStream));
    }

    protected override Func<Context, CancellationToken, Task<BoxFile>> DoAction()
    {
        return async (_, _) =>
        {
            // A non-seekable stream always takes the single-request path whatever its size, since
            // Length is never read for it; a seekable stream of exactly SmallFileMaxSizeInBytes
            // also goes single-request.
            if (_uploadStream.CanSeek && _uploadStream.Length > BoxConstants.SmallFileMaxSizeInBytes)
            {
                // Each attempt sends the whole stream again.
                _uploadStream.Position = 0;
                // This path reads Parent.Id directly, so the request must have a parent set,
                // whereas the context below tolerates a null Parent.
                return await _userClient.FilesManager
                    .UploadUsingSessionAsync(_uploadStream, _uploadFileRequest.Name, _uploadFileRequest.Parent.Id)
                    .ConfigureAwait(false);
            }

            // Here the whole request object goes to the SDK, which takes the name and parent from
            // it.
            return await _userClient.FilesManager.UploadAsync(_uploadFileRequest, _uploadStream).ConfigureAwait(false);
        };
    }

    protected override void HandleException(Exception exception)
    {
        // Only a conflict typed for BoxFile maps to the already-exists exception; any other
        // conflict falls through to the general upload error.
        if (exception is BoxConflictException<BoxFile>)
        {
            throw new BoxFileAlreadyExistsException($"File {_uploadFileRequest.Name} already exists", exception);
        }

        throw new BoxItemsRequestException($"Unable to upload file {_uploadFileRequest.Name}", exception);
    }

    protected override RequestContext GetContext() => new()
    {
        OperationKey = nameof(BoxItemUploader),
        Data = $"File name: {_uploadFileRequest.Name}, Parent folder ID: {_uploadFileRequest.Parent?.Id}"
    };
}
