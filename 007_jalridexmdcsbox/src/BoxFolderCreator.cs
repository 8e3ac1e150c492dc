/*
 * Creates a named folder under a given parent folder and yields its ID, as a request built on the
 * StorageApiRequest base that receives the retry policy. The delegate from DoAction makes the
 * call, HandleException wraps any exception it is given with the folder name, and GetContext
 * labels the operation. A name conflict counts as success when Box reports the existing folder.
 */
using Box.V2.Exceptions;
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

internal sealed class BoxFolderCreator : StorageApiRequest<string>, IBoxFolderCreator
{
    private readonly IBoxClient _userClient;
    private readonly string _folderName;
    private readonly string _parentFolderId;

    public BoxFolderCreator(IBoxClient userClient,
        string folderName,
        string parentFolderId,
        IAsyncPolicy asyncRetryPolicy)
        : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        _folderName = folderName ?? throw new ArgumentNullException(nameof(folderName));
        _parentFolderId = parentFolderId ?? throw new ArgumentNullException(nameof(parentFolderId));
    }

    protected override Func<Context, CancellationToken, Task<string>> DoAction()
    {
        // The Polly Context argument is not used; only the token matters.
        return async(_, cancellationToken) =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            try
            {
                // The parent is typed as a folder, so _parentFolderId must be a folder ID.
                var boxFolder = await _userClient
                    .FoldersManager
                    .CreateAsync(new BoxFolderRequest
                    {
                        Name = _folderName,
                        Parent = new BoxRequestEntity { Id = _parentFolderId, Type = BoxType.folder }
                    })
                    .ConfigureAwait(false);

                return boxFolder.Id;
            }
            catch(BoxConflictException<BoxFolder> ex)
            {
                // The folder already exists
                // Getting the folder ID
                var boxFolder = ex.ConflictingItems?.FirstOrDefault();
                // Returning the conflicting folder's ID means a repeat run with the same name and
                // parent yields the existing folder instead of failing; if no conflicting item is
                // reported, it throws instead.
                if(boxFolder != null)
                {
                    return boxFolder.Id;
                }

                throw new BoxCreateFolderException("Cannot create folder", ex);
            }
        };
    }

    protected override void HandleException(Exception exception)
    {
        throw new BoxItemsRequestException("Unable to create folder with name " + _folderName, exception);
    }

    protected override RequestContext GetContext() => new()
    {
        OperationKey = nameof(BoxFolderCreator),
        Data = "Box folder name: " + _folderName
    };
}
