using System;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box
{
    /// <summary>
    ///     Retrieves the details about a created folder.
    /// </summary>
    internal sealed class BoxFolderRetriever :
        StorageApiRequest<BoxItem>,
        IBoxFolderRetriever
    {
        /// <summary>
        /// Although the parameter is called an item ID, it is passed to the folders manager, so it
        /// must identify a folder.
        /// </summary>
        private readonly IBoxClient _userClient;
        private readonly string _itemId;

        /// <summary>
        /// Initializes a new instance of <see cref="BoxFolderRetriever"/> class.
        /// </summary>
        /// <param name="userClient">The client used to communicate with Box API.</param>
        /// <param name="itemId">The unique identifier that represents a folder.
        /// The ID for any folder can be determined by visiting a folder in the web application
        /// and copying the ID from the URL.</param>
        /// <param name="asyncRetryPolicy">The policy configured to execute retries for this request.</param>
        public BoxFolderRetriever(
            IBoxClient userClient,
            string itemId,
            IAsyncPolicy asyncRetryPolicy)
            : base(asyncRetryPolicy)
        {
            // Only a null ID is rejected; an ID for a file or a missing folder is not detected
            // until the Box call fails.
            _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            _itemId = itemId ?? throw new ArgumentNullException(nameof(itemId));
        }

        /// <inheritdoc />
        protected sealed override Func<Context, CancellationToken, Task<BoxItem>> DoAction()
        {
            // The result is returned as the general item type rather than a folder type, so
            // callers needing folder members must cast it.
            return async (_, _) => await _userClient
                .FoldersManager
                .GetInformationAsync(_itemId)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        protected sealed override void HandleException(Exception exception)
        {
            // Any failure, including one where the ID refers to no folder, is reported with the
            // same not-found message.
            throw new BoxItemsRequestException(
                $"Unable to find item with ID {_itemId}",
                exception);
        }

        /// <inheritdoc />
        protected sealed override RequestContext GetContext()
        {
            return new RequestContext
            {
                OperationKey = nameof(BoxFolderRetriever),
                Data = $"Box item ID: {_itemId}"
            };
        }
    }
}
