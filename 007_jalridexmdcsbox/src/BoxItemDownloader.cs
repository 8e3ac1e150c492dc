/*
 * Downloads one Box file's content as a stream through the user client, as a retried
 * StorageApiRequest. Errors become BoxItemsRequestException with a fixed message.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using Polly;
using Polly.Retry;

namespace jalridex.mdcs.box
{
    internal sealed class BoxItemDownloader : StorageApiRequest<Stream>, IBoxItemDownloader
    {
        private readonly IBoxClient _userClient;
        private readonly string _fileId;

        public BoxItemDownloader(IBoxClient userClient, string fileId, IAsyncPolicy asyncRetryPolicy) : base(
            asyncRetryPolicy)
        {
            _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            _fileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
        }

        protected override Func<Context, CancellationToken, Task<Stream>> DoAction()
        {
            // The SDK stream is returned directly without buffering, so reading and releasing it
            // are left to whoever receives the result.
            return async (_, _) => await _userClient.FilesManager.DownloadAsync(_fileId)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        protected override void HandleException(Exception exception)
        {
            const string errorMessagePrefix = "Error encountered when downloading an item from Box";
            // The message does not include the file ID; only the request context below carries it.
            throw new BoxItemsRequestException(errorMessagePrefix, exception);
        }

        protected override RequestContext GetContext()
        {
            return new RequestContext
            {
                OperationKey = nameof(BoxItemDownloader),
                Data = $"Box file ID: {_fileId} "
            };
        }
    }
}
