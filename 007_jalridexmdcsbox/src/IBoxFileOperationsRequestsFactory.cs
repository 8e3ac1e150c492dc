/*
 * Declares builders that each return one Box file request object for a user client. They cover
 * download, upload from a stream, delete, purge, updating information, and reading or creating
 * metadata. Each is keyed by file ID or a BoxFileRequest.
 */
using Box.V2.Models;

namespace jalridex.mdcs.box;

public interface IBoxFileOperationsRequestsFactory
{
    IBoxItemDownloader DownloadItem(IBoxClient userClient, string fileId);

    IBoxItemUploader UploadItem(IBoxClient userClient, BoxFileRequest uploadFileRequest, Stream uploadStream);

    IBoxItemDeleter DeleteItem(IBoxClient userClient, string fileId);

    IBoxItemPurger PurgeItem(IBoxClient userClient, string fileId);

    IBoxItemInformationUpdater UpdateItemInformation(IBoxClient userClient, BoxFileRequest uploadFileRequest);

    IBoxItemMetadataRetriever GetFileMetadata(IBoxClient userClient, string fileId);

    IBoxItemMetadataCreator CreateFileMetadata(IBoxClient userClient, string fileId, BoxFileMetadata boxFileMetadata);
}
