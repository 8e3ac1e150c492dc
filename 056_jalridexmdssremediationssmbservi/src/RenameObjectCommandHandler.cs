/*
 * Renames an object in storage through the object operations service, retrying under a policy
 * built per request. The rename result is returned on success. An ObjectRenameException that
 * outlasts the retries yields a Failed response with that exception, while cancellation and other
 * exceptions propagate.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using JetBrains.Annotations;
using MediatR;
using Polly;
using System;
using System.Threading;
using System.Threading.Tasks;

#endregion

	#region Classes

	[UsedImplicitly]
	internal class RenameObjectCommandHandler
		: IRequestHandler<RenameObjectCommandRequest, RenameObjectCommandResponse>
	{
		#region Fields

		private readonly IObjectOperationsService _objectOperationsService;

		private readonly IRemediationRetryPolicy<ObjectRenameException> _retryPolicy;

		#endregion Fields

		#region Constructors

		public RenameObjectCommandHandler(
			IObjectOperationsService objectOperationsService,
			IRemediationRetryPolicy<ObjectRenameException> retryPolicy)
		{
			_objectOperationsService =
				objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
			_retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
		}

		#endregion Constructors

		#region Methods

		public async Task<RenameObjectCommandResponse> Handle(
			RenameObjectCommandRequest request,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			try
			{
				var renamedObjectResult = await _retryPolicy
					.CreateRetryPolicy()
					.ExecuteAsync(
						async (_, token) =>
						{
							// Checked per attempt so no rename is issued after cancellation.
							token.ThrowIfCancellationRequested();
							// Passes storage, account, object and new name; the successful
							// attempt's result is returned in the response.
							return await _objectOperationsService
								.Rename(
									request.Storage,
									request.Account,
									request.ObjectMessage,
									request.NewObjectName,
									token)
								.ConfigureAwait(false);
						},
						new RemediationRetryContext(request.ObjectMessage),
						cancellationToken)
					.ConfigureAwait(false);

				return new RenameObjectCommandResponse
				{
					RemediationResult = RemediationResult.Success, RenameObjectResult = renamedObjectResult
				};
			}
			catch (ObjectRenameException ex)
			{
				return new RenameObjectCommandResponse
				{
					RemediationResult = RemediationResult.Failed, Exception = ex
				};
			}
		}

		#endregion Methods
	}

	#endregion Classes
}
