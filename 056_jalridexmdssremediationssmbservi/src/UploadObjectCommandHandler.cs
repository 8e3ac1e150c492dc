/*
 * Uploads a stream to SMB storage. It first builds the upload information from the target storage,
 * account, content and location, then runs the upload under a retry policy built per request. An
 * ObjectUploadException, from the builder or from a final failed attempt, becomes a Failed
 * response. Any other exception propagates.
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

	internal class UploadObjectCommandHandler : IRequestHandler<UploadObjectCommandRequest, UploadObjectCommandResponse>
	{
		#region Fields

		private readonly IObjectOperationsService _objectOperationsService;

		private readonly IObjectInformationBuilder _objectInformationBuilder;

		private readonly IRemediationRetryPolicy<ObjectUploadException> _retryPolicy;

		#endregion Fields

		#region Constructors

		public UploadObjectCommandHandler(
			IObjectOperationsService objectOperationsService,
			IRemediationRetryPolicy<ObjectUploadException> retryPolicy,
			IObjectInformationBuilder objectInformationBuilder)
		{
			_objectOperationsService =
				objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
			_retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
			_objectInformationBuilder =
				objectInformationBuilder ?? throw new ArgumentNullException(nameof(objectInformationBuilder));
		}

		#endregion Constructors

		#region Methods

		public async Task<UploadObjectCommandResponse> Handle(
			UploadObjectCommandRequest request,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			try
			{
				// Built once, before the retry policy runs, so every attempt reuses the same
				// upload information and content stream.
				ObjectUploadInformation objectUploadInformation = _objectInformationBuilder.CreateUploadObjectInformation(
					request.StorageToUpload,
					request.Account,
					request.ContentToUpload,
					request.UploadLocation);

				UploadObjectResult uploadObjectResult = await _retryPolicy
					.CreateRetryPolicy()
					.ExecuteAsync(
						async (_, token) =>
						{
							// Checked per attempt so no upload starts after cancellation.
							token.ThrowIfCancellationRequested();
							return await _objectOperationsService.Upload(
									objectUploadInformation,
									token)
								.ConfigureAwait(false);
						},
						new RemediationRetryContext(request.Object),
						cancellationToken)
					.ConfigureAwait(false);

				return new UploadObjectCommandResponse
				{
					RemediationResult = RemediationResult.Success,
					UploadObjectResult = uploadObjectResult
				};
			}
			catch (ObjectUploadException ex)
			{
				return new UploadObjectCommandResponse { RemediationResult = RemediationResult.Failed, Exception = ex };
			}
		}

		#endregion Methods
	}

	#endregion Classes
}
