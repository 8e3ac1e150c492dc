using Box.V2.Models;

namespace jalridex.mdcs.box;

/// <summary>
///     Interface exposing Box item API request creation
/// </summary>
/// <remarks>
///     For more information about Box item API requests - see online documentation:
///     https://github.com/box/box-windows-sdk-v2
/// </remarks>
public interface IBoxObjectOperationsRequestsFactory
{
    /// <summary>
    ///     Uploads a file
    /// </summary>
    /// <param name="userClient">The Box client</param>
    /// <param name="uploadFileRequest">Information about the file to be uploaded</param>
    /// <param name="uploadStream">The stream of the file that should be uploaded</param>
    /// <returns>
    ///     The file id of the uploaded Box item
    /// </returns>
    IBoxItemUploader Upload(IBoxClient userClient, BoxFileRequest uploadFileRequest, Stream uploadStream);

    /// <summary>
    ///     Deletes a file.
    /// </summary>
    /// <param name="userClient">The Box client</param>
    /// <param name="fileId">The identifier of the Box item to be deleted</param>
    IBoxItemDeleter Delete(IBoxClient userClient, string fileId);

    /// <summary>
    ///     Removes a file from the trashcan. These files are found by listing a user's trash (<see cref="IBoxFolderListerRequestsFactory.GetItemsInTrashcan(IBoxClient, ListQueryParams?)" />).
    /// </summary>
    /// <param name="userClient">The Box client</param>
    /// <param name="fileId">The identifier of the Box item to be removed from trashcan</param>
    IBoxItemPurger Purge(IBoxClient userClient, string fileId);

    /// <summary>
    ///     Updates Box file's information
    /// </summary>
    /// <param name="userClient">The Box client</param>
    /// <param name="uploadFileRequest">The file with updated information</param>
    IBoxItemInformationUpdater Update(IBoxClient userClient, BoxFileRequest uploadFileRequest);

    /// <summary>
    ///     Gets the metadata of the Box item with a specific <paramref name="fileId" />.
    /// </summary>
    /// <param name="userClient">The client of the User owning the Box item</param>
    /// <param name="fileId">The identifier of the requested file</param>
    /// <returns>
    ///     The request retrieving the metadata of the Box file
    /// </returns>
    IBoxItemMetadataRetriever GetObjectMetadata(IBoxClient userClient, string fileId);

    /// <summary>
    ///     Creates metadata for a Box item.
    /// </summary>
    /// <param name="userClient">The client of the User owning the Box item</param>
    /// <param name="fileId">The identifier of the file</param>
    /// <param name="boxFileMetadata">The metadata</param>
    IBoxItemMetadataCreator CreateObjectMetadata(IBoxClient userClient, string fileId, BoxFileMetadata boxFileMetadata);
}
