/*
 * Produces a Box client that acts as a given user, derived from an existing admin client and run
 * as a retried StorageApiRequest. If the admin's own account is already that user, the admin
 * client is returned as is. Otherwise a JWT user token is obtained using the admin's config.
 * Access-denied and password-reset errors become BoxUserActionNeededException; everything else
 * becomes BoxClientRequestException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Exceptions;
using Box.V2.JWTAuth;
using jalridex.mdcs.common;
using Polly;
using Polly.Retry;

namespace jalridex.mdcs.box
{
	internal sealed class BoxUserClientInitializer : StorageApiRequest<IBoxClient>
	{
		private readonly IBoxClient _adminClient;

		private readonly string _userId;

		public BoxUserClientInitializer(IBoxClient adminClient, string userId, IAsyncPolicy asyncRetryPolicy)
			: base(asyncRetryPolicy)
		{
			_adminClient = (adminClient ?? throw new ArgumentNullException("adminClient"));
			_userId = (userId ?? throw new ArgumentNullException("userId"));
		}

		protected override Func<Context, CancellationToken, Task<IBoxClient>> DoAction()
		{
			return async delegate
			{
				// The constructor only rejects null, so an empty or blank ID is caught here before
				// any Box call.
				if (string.IsNullOrWhiteSpace(_userId))
				{
					throw new BoxClientRequestException("Unable to create Box User client because the provided user ID is empty");
				}
				// This check costs one Box call per creation. Matching by ID avoids requesting a
				// token for the admin's own account.
				if ((await _adminClient.UsersManager.GetCurrentUserInformationAsync().ConfigureAwait(continueOnCapturedContext: false)).Id == _userId)
				{
					return _adminClient;
				}
				BoxJWTAuth boxJwtAuth = new BoxJWTAuth(_adminClient.Config);
				string userToken = boxJwtAuth.UserToken(_userId);
				return (BoxClient)boxJwtAuth.UserClient(userToken, _userId);
			};
		}

		protected override void HandleException(Exception exception)
		{
			if (exception is BoxException boxException && (boxException.IsAccessDeniedException() || boxException.IsPasswordResetRequiredException()))
			{
				throw new BoxUserActionNeededException("Unable to create Box User client for user ID " + _userId + " because : " + exception.Message, exception);
			}
			throw new BoxClientRequestException("Unable to create Box User client", exception);
		}

		protected override RequestContext GetContext()
		{
			return new RequestContext
			{
				OperationKey = "BoxUserClientInitializer",
				Data = ("Box user ID: " + _userId)
			};
		}
	}
}
