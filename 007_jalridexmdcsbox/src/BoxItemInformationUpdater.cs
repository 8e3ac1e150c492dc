using System;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box
{
    /// <summary>
    ///     Updates the information for an item of type file.
    /// </summary>
    internal sealed class BoxItemInformationUpdater :
        StorageApiRequest<BoxFile>,
        IBoxItemInformationUpdater
    {
        /// <summary>
        /// Dependencies are checked once at construction, so the action delegate can use them
        /// without null checks on each retry.
        /// </summary>
        private readonly IBoxClient _userClient;
        private readonly BoxFileRequest _boxFileRequest;

        /// <summary>
        /// Initializes a new instance of <see cref="BoxItemInformationUpdater"/> class.
        /// </summary>
        /// <param name="userClient">The client used to communicate with Box API.</param>
        /// <param name="boxFileRequest">The object containing the information about the file to be update.</param>
        /// <param name="asyncRetryPolicy">The policy configured to execute retries for this request.</param>
        public BoxItemInformationUpdater(
            IBoxClient userClient,
            BoxFileRequest boxFileRequest,
            IAsyncPolicy asyncRetryPolicy)
            : base(asyncRetryPolicy)
        {
            _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            _boxFileRequest = boxFileRequest ?? throw new ArgumentNullException(nameof(boxFileRequest));
        }

        /// <inheritdoc />
        protected sealed override Func<Context, CancellationToken, Task<BoxFile>> DoAction()
        {
            // The delegate ignores the Polly context and cancellation token, so cancelling does
            // not stop an update already sent to Box; each retry resends the same request object.
            return async (_, _) => await _userClient
                .FilesManager
                .UpdateInformationAsync(_boxFileRequest)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        protected sealed override void HandleException(Exception exception)
        {
            // Every failure, whatever its cause, is rethrown as a request exception naming both
            // the file ID and the target name so callers can tell which rename failed.
            throw new BoxItemsRequestException(
                $"Unable to rename file with ID: {_boxFileRequest.Id} to {_boxFileRequest.Name}",
                exception);
        }

        /// <inheritdoc />
        protected sealed override RequestContext GetContext()
        {
            // The operation key is the class name, which keeps log entries for this request type
            // grouped even if the request data differs.
            return new RequestContext
            {
                OperationKey = nameof(BoxItemInformationUpdater),
                Data = $"Box file ID: {_boxFileRequest.Id}, File name: {_boxFileRequest.Name}"
            };
        }
    }
}
