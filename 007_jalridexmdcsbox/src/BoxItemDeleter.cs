/*
 * Deletes one Box file as a retried StorageApiRequest. The action calls the files manager's
 * DeleteAsync through the user client and returns the SDK's boolean in a DeleteBoxItemResult.
 * Failures are rethrown as BoxItemsRequestException naming the file.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using Polly;
using Polly.Retry;

namespace jalridex.mdcs.box
{
    internal sealed class BoxItemDeleter : StorageApiRequest<DeleteBoxItemResult>, IBoxItemDeleter
    {
        private readonly IBoxClient _userClient;
        private readonly string _fileId;

        public BoxItemDeleter(
            IBoxClient userClient,
            string fileId, IAsyncPolicy asyncRetryPolicy) : base(asyncRetryPolicy)
        {
            _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            // Only null is rejected here, so an empty ID still reaches Box.
            _fileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
        }

        protected override Func<Context, CancellationToken, Task<DeleteBoxItemResult>> DoAction()
        {
            return async (_, _) =>
            {
                // The result is the SDK's own answer, so false is reported as a result instead of
                // becoming an exception.
                var isDeleted = await _userClient.FilesManager.DeleteAsync(_fileId).ConfigureAwait(continueOnCapturedContext: false);
                return new DeleteBoxItemResult
                {
                    IsDeleted = isDeleted
                };
            };
        }

        protected override void HandleException(Exception exception)
        {
            const string errorMessagePrefix = "Unable to delete file with id";
            // For file ID 123 the message reads "Unable to delete file with id 123".
            throw new BoxItemsRequestException($"{errorMessagePrefix} {_fileId}", exception);
        }

        protected override RequestContext GetContext()
        {
            return new RequestContext
            {
                OperationKey = nameof(BoxItemDeleter),
                Data = $"Box file ID: {_fileId}"
            };
        }
    }
}
