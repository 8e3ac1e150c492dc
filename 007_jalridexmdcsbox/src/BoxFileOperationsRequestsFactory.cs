/*
 * Builds the per-file Box operations: download, upload, delete, purge, information update,
 * metadata read and metadata create. Each is bound to the caller's client, its file arguments and
 * the retry policy inherited from BoxRequestsFactoryBase. Every call returns a new request object,
 * and all of them share the one policy this factory got at construction.
 */
using System.IO;
using Box.V2.Models;
using Polly.Retry;

namespace jalridex.mdcs.box
{
    public sealed class BoxFileOperationsRequestsFactory : BoxRequestsFactoryBase, IBoxFileOperationsRequestsFactory
    {
        public BoxFileOperationsRequestsFactory(IBoxRetryPolicyFactory retryPolicyFactory) : base(
            retryPolicyFactory)
        {
        }

        public IBoxItemDownloader DownloadItem(IBoxClient userClient, string fileId)
        {
            return new BoxItemDownloader(userClient, fileId, BoxRetryPolicy);
        }

        /// <summary>
        /// The stream is passed to the uploader as is; this factory neither reads nor disposes it.
        /// </summary>
        public IBoxItemUploader UploadItem(IBoxClient userClient, BoxFileRequest uploadFileRequest, Stream uploadStream)
        {
            return new BoxItemUploader(userClient, uploadFileRequest, uploadStream, BoxRetryPolicy);
        }

        public IBoxItemDeleter DeleteItem(IBoxClient userClient, string fileId)
        {
            return new BoxItemDeleter(userClient, fileId, BoxRetryPolicy);
        }

        public IBoxItemPurger PurgeItem(IBoxClient userClient, string fileId)
        {
            return new BoxItemPurger(userClient, fileId, BoxRetryPolicy);
        }

        public IBoxItemInformationUpdater UpdateItemInformation(IBoxClient userClient, BoxFileRequest boxFileRequest)
        {
            return new BoxItemInformationUpdater(userClient, boxFileRequest, BoxRetryPolicy);
        }

        /// <summary>
        /// The metadata read needs only the file ID, while the create below also takes the
        /// BoxFileMetadata to write.
        /// </summary>
        public IBoxItemMetadataRetriever GetFileMetadata(IBoxClient userClient, string fileId)
        {
            return new BoxItemMetadataRetriever(userClient, fileId, BoxRetryPolicy);
        }

        public IBoxItemMetadataCreator CreateFileMetadata(IBoxClient userClient, string fileId,
            BoxFileMetadata boxFileMetadata)
        {
            return new BoxItemMetadataCreator(userClient, fileId, boxFileMetadata, BoxRetryPolicy);
        }
    }
}
