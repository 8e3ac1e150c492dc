/*
 * Fetches the current Box user's profile as a retry-wrapped request. DoAction supplies the SDK
 * call, GetContext names the operation, and HandleException turns any failure into a
 * BoxUsersRequestException. The base StorageApiRequest receives the retry policy given here.
 */
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.box
{
    internal sealed class BoxCurrentUserRetriever : StorageApiRequest<BoxUser>, IBoxCurrentUserRetriever
    {
        private readonly IBoxClient _userClient;

        public BoxCurrentUserRetriever(IBoxClient userClient, IAsyncPolicy asyncRetryPolicy) : 
            base(asyncRetryPolicy)
        {
            // A null client fails at construction, so a request can never be built without one.
            _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        }

        protected override Func<Context, CancellationToken, Task<BoxUser>> DoAction()
        {
            // Both delegate arguments are discarded, so the cancellation token given to Execute is
            // not passed to the SDK call.
            return async (_, _) => await _userClient.UsersManager.GetCurrentUserInformationAsync().ConfigureAwait(false);
        }

        protected override void HandleException(Exception exception)
        {
            // Always throws and keeps the original error as the inner exception.
            throw new BoxUsersRequestException("Unable to get current user information", exception);
        }

        protected override RequestContext GetContext()
        {
            return new RequestContext()
            {
                OperationKey = nameof(BoxCurrentUserRetriever)
            };
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base Execute.
        /// </summary>
        Task<BoxUser> IStorageApiRequest<BoxUser>.Execute(CancellationToken cancellationToken)
        {
            return base.Execute(cancellationToken);
        }
    }
}
