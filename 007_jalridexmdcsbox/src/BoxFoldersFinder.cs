/*
 * Searches Box by name for folder items and returns the raw search entries as a retry-wrapped
 * request. DoAction runs the search, GetContext labels it with the folder name, and
 * HandleException rethrows failures as BoxItemsRequestException with that name in the message.
 */
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.box
{
    internal sealed class BoxFoldersFinder : StorageApiRequest<IEnumerable<BoxItem>>, IBoxFoldersFinder
    {
        private readonly IBoxClient _userClient;
        private readonly string _folderName;

        public BoxFoldersFinder(IBoxClient userClient, string folderName, IAsyncPolicy asyncRetryPolicy)
            : base(asyncRetryPolicy)
        {
            _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            // Null is rejected, but an empty or whitespace name is accepted and passed to the
            // search as is.
            _folderName = folderName ?? throw new ArgumentNullException(nameof(folderName));
        }

        protected override Func<Context, CancellationToken, Task<IEnumerable<BoxItem>>> DoAction()
        {
            // The search is limited to type "folder" and only Entries is returned, so results are
            // name matches that may sit at any path; callers must filter them further.
            return async (_, _) => (await _userClient.SearchManager.QueryAsync(_folderName, type: "folder").ConfigureAwait(false)).Entries;
        }

        protected override void HandleException(Exception exception)
        {
            throw new BoxItemsRequestException("Unable to find folder with name " + _folderName, exception);
        }

        protected override RequestContext GetContext()
        {
            return new RequestContext()
            {
                OperationKey = nameof(BoxFoldersFinder),
                Data = "Box folder name: " + _folderName
            };
        }

        Task<IEnumerable<BoxItem>> IStorageApiRequest<IEnumerable<BoxItem>>.Execute(CancellationToken cancellationToken)
        {
            return base.Execute(cancellationToken);
        }
    }
}
