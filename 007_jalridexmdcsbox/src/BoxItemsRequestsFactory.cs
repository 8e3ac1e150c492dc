/*
 * Builds the item lookups: file searches, folder searches, single-item retrieval and paged folder
 * listings. Each is bound to the caller's client and the retry policy from BoxRequestsFactoryBase.
 */
using System.Collections.Generic;
using Polly.Retry;

namespace jalridex.mdcs.box
{
    public sealed class BoxItemsRequestsFactory : BoxRequestsFactoryBase, IBoxItemsRequestsFactory
    {
        public BoxItemsRequestsFactory(IBoxRetryPolicyFactory retryPolicyFactory) : base(retryPolicyFactory)
        {
        }

        public IBoxFilesFinder FindFiles(IBoxClient userClient, string filePath)
        {
            return new BoxFilesFinder(userClient, filePath, BoxRetryPolicy);
        }

        public IBoxFoldersFinder FindFolders(IBoxClient userClient, string folderName)
        {
            return new BoxFoldersFinder(userClient, folderName, BoxRetryPolicy);
        }

        /// <summary>
        /// RetrieveItem returns a BoxFolderRetriever and RetrieveFile returns a
        /// BoxSingleObjectRetriever; each takes one ID.
        /// </summary>
        public IBoxFolderRetriever RetrieveItem(IBoxClient userClient, string itemId)
        {
            return new BoxFolderRetriever(userClient, itemId, BoxRetryPolicy);
        }

        public IBoxSingleObjectRetriever RetrieveFile(IBoxClient userClient, string fileId)
        {
            return new BoxSingleObjectRetriever(userClient, fileId, BoxRetryPolicy);
        }

        /// <summary>
        /// Fields, limit and offset are passed through unchanged; this factory does no paging of
        /// its own.
        /// </summary>
        public IBoxFolderItemsRetriever RetrieveFolderItems(IBoxClient userClient, string folderId,
            IEnumerable<string> fields, int limit, int offset)
        {
            return new BoxFolderItemsRetriever(userClient, folderId, fields, limit, offset, BoxRetryPolicy);
        }
    }
}
