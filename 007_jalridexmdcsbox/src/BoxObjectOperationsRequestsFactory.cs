/*
 * Builds request objects for single-item Box operations, each bound to a user client, its
 * arguments and the BoxRetryPolicy inherited from BoxRequestsFactoryBase. Every method returns a
 * new request object; callers such as BoxMetadataService run it with Execute.
 */
using Box.V2.Models;
using Polly.Retry;

namespace jalridex.mdcs.box;

/// <summary>
///     Generator of Box item API requests
/// </summary>
/// <remarks>
///     For more information about Box item API requests - see online documentation:
///     https://github.com/box/box-windows-sdk-v2
/// </remarks>
public sealed class BoxObjectOperationsRequestsFactory : BoxRequestsFactoryBase, IBoxObjectOperationsRequestsFactory
{
    /// <summary>
    /// The retry policy factory goes to the base class, which supplies BoxRetryPolicy for the
    /// requests built here.
    /// </summary>
    public BoxObjectOperationsRequestsFactory(IBoxRetryPolicyFactory retryPolicyFactory) : base(retryPolicyFactory)
    {
    }

    public IBoxItemUploader Upload(IBoxClient userClient, BoxFileRequest uploadFileRequest, Stream uploadStream)
    {
        // The factory neither reads nor disposes the stream; it passes it to the uploader as is.
        return new BoxItemUploader(userClient, uploadFileRequest, uploadStream, BoxRetryPolicy);
    }

    public IBoxItemDeleter Delete(IBoxClient userClient, string fileId)
    {
        return new BoxItemDeleter(userClient, fileId, BoxRetryPolicy);
    }

    public IBoxItemPurger Purge(IBoxClient userClient, string fileId)
    {
        return new BoxItemPurger(userClient, fileId, BoxRetryPolicy);
    }

    public IBoxItemInformationUpdater Update(IBoxClient userClient, BoxFileRequest boxFileRequest)
    {
        return new BoxItemInformationUpdater(userClient, boxFileRequest, BoxRetryPolicy);
    }

    public IBoxItemMetadataRetriever GetObjectMetadata(IBoxClient userClient, string fileId)
    {
        return new BoxItemMetadataRetriever(userClient, fileId, BoxRetryPolicy);
    }

    /// <summary>
    /// Each call covers one metadata instance, which is how BoxMetadataService writes a list of
    /// them.
    /// </summary>
    public IBoxItemMetadataCreator CreateObjectMetadata(IBoxClient userClient,
        string fileId,
        BoxFileMetadata boxFileMetadata)
    {
        return new BoxItemMetadataCreator(userClient, fileId, boxFileMetadata, BoxRetryPolicy);
    }
}
