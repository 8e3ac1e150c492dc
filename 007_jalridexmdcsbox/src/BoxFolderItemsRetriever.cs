using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box
{
    /// <summary>
    ///     Retrieves all the items from a folder.
    /// </summary>
    internal sealed class BoxFolderItemsRetriever :
        StorageApiRequest<BoxCollection<BoxItem>>,
        IBoxFolderItemsRetriever
    {
        /// <summary>
        /// Limit and offset describe one page, so listing a whole folder takes one instance per
        /// page with the offset advanced each time; for example with limit 1000, the second page
        /// starts at offset 1000.
        /// </summary>
        private readonly IBoxClient _userClient;
        private readonly string _folderId;
        private readonly int _limit;
        private readonly IEnumerable<string> _fields;
        private readonly int _offset;

        /// <summary>
        /// Initializes a new instance of <see cref="BoxFolderItemsRetriever"/> class.
        /// </summary>
        /// <param name="userClient">The client used to communicate with Box API.</param>
        /// <param name="folderId">The unique identifier for a folder whose items are needed.</param>
        /// <param name="fields">Attribute(s) to include in the response.</param>
        /// <param name="limit">The maximum number of items to return. The number cannot exceed 1000.</param>
        /// <param name="offset">The offset of the item at which to begin the response.</param>
        /// <param name="asyncRetryPolicy">The policy configured to execute retries for this request.</param>
        public BoxFolderItemsRetriever(IBoxClient userClient,
            string folderId,
            IEnumerable<string> fields,
            int limit,
            int offset,
            IAsyncPolicy asyncRetryPolicy)
            : base(asyncRetryPolicy)
        {
            // Limit and offset are stored without range checks, so out-of-range values reach the
            // Box API as given.
            _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            _folderId = folderId ?? throw new ArgumentNullException(nameof(folderId));
            // Null fields (the default of IBoxItemsRequests.GetFolderItems) asks for the default fields.
            _fields = fields;
            _limit = limit;
            _offset = offset;
        }

        /// <inheritdoc />
        protected sealed override Func<Context, CancellationToken, Task<BoxCollection<BoxItem>>> DoAction()
        {
            // The page returned is a collection whose total count lets the caller decide whether
            // another page with a larger offset is needed.
            return async (_, _) => await _userClient
                .FoldersManager
                .GetFolderItemsAsync(_folderId, _limit, _offset, _fields)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        protected sealed override void HandleException(Exception exception)
        {
            // The message names only the folder; limit and offset appear in the request context,
            // not here.
            throw new BoxItemsRequestException(
                $"Unable to retrieve items for folder with ID  {_folderId}",
                exception);
        }

        /// <inheritdoc />
        protected sealed override RequestContext GetContext()
        {
            // Including limit and offset in the log data lets a failed page be located within a
            // multi-page listing.
            return new RequestContext
            {
                OperationKey = nameof(BoxFolderItemsRetriever),
                Data = $"Box folder ID: {_folderId}, " +
                       $"Limit: {_limit}, " +
                       $"Offset: {_offset}"
            };
        }
    }
}
