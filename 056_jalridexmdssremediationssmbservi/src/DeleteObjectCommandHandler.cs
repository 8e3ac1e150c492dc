/*
 * Deletes an object from storage through the object operations service, wrapped in a retry policy.
 * It reports Success once a delete attempt completes. It reports Failed with the exception when an
 * ObjectDeleteException escapes the policy.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using Polly;
using System;
using System.Threading;
using System.Threading.Tasks;

#endregion

	#region Classes

	internal class DeleteObjectCommandHandler
		: IRequestHandler<DeleteObjectCommandRequest, DeleteObjectCommandResponse>
	{
		#region Fields

		private readonly IObjectOperationsService _objectOperationsService;

		private readonly IRemediationRetryPolicy<ObjectDeleteException> _retryPolicy;

		#endregion Fields

		#region Constructors

		public DeleteObjectCommandHandler(
			IObjectOperationsService objectOperationsService,
			IRemediationRetryPolicy<ObjectDeleteException> retryPolicy)
		{
			_objectOperationsService =
				objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
			_retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
		}

		#endregion Constructors

		#region Methods

		public async Task<DeleteObjectCommandResponse> Handle(
			DeleteObjectCommandRequest request,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			try
			{
				// A new policy is built for every request, so no retry state carries over between
				// deletions.
				await _retryPolicy
					.CreateRetryPolicy()
					.ExecuteAsync(
						async (_, token) =>
						{
							// Checked at the start of each attempt, so a retry begun after
							// cancellation never issues another delete.
							token.ThrowIfCancellationRequested();
							await _objectOperationsService.Delete(
									request.CurrentStorage,
									request.Account,
									request.OriginalObjectMessage,
									token)
								.ConfigureAwait(false);
						},
						new RemediationRetryContext(request.OriginalObjectMessage),
						cancellationToken)
					.ConfigureAwait(false);

				return new DeleteObjectCommandResponse { RemediationResult = RemediationResult.Success };
			}
			catch (ObjectDeleteException ex)
			{
				return new DeleteObjectCommandResponse { RemediationResult = RemediationResult.Failed, Exception = ex };
			}
		}

		#endregion Methods
	}

	#endregion Classes
}
