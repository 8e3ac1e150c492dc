/*
 * Builds an enterprise-level Box client by giving the StorageApiRequest base a retry policy, a JWT
 * admin-token action, an error translation and a context label. BoxClientFactory creates one of
 * these for each admin-client request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Config;
using Box.V2.JWTAuth;
using jalridex.mdcs.common;
using Polly;
using Polly.Retry;

namespace jalridex.mdcs.box
{
	internal sealed class BoxAdminClientInitializer : StorageApiRequest<IBoxClient>
	{
		private readonly BoxConfig _boxConfig;

		public BoxAdminClientInitializer(BoxConfig boxConfig, IAsyncPolicy asyncRetryPolicy)
			: base(asyncRetryPolicy)
		{
			_boxConfig = (boxConfig ?? throw new ArgumentNullException("boxConfig"));
		}

		protected override Func<Context, CancellationToken, Task<IBoxClient>> DoAction()
		{
			// The context and token are not used. The token exchange runs synchronously, and its
			// wrapped result is returned as an already-completed task.
			return (Context _, CancellationToken _) =>
			{
				BoxJWTAuth boxJwtAuth = new BoxJWTAuth(_boxConfig);
				string adminToken = boxJwtAuth.AdminToken();
				return Task.FromResult<IBoxClient>((BoxClient)boxJwtAuth.AdminClient(adminToken));
			};
		}

		protected override void HandleException(Exception exception)
		{
			throw new BoxClientRequestException("Unable to create Box Admin client", exception);
		}

		protected override RequestContext GetContext()
		{
			return new RequestContext
			{
				OperationKey = "BoxAdminClientInitializer"
			};
		}
	}
}
