/*
 * Downloads an object's content as a stream through the object operations service, retrying under
 * a policy built per request. On success the stream is returned inside a response that owns it.
 * When an ObjectDownloadException escapes the retries, the response is Failed and carries that
 * exception.
 */
using MediatR;
using Polly;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.smb.service
{
	#region Usings



	#endregion

	#region Classes

	internal class DownloadObjectCommandHandler
		: IRequestHandler<DownloadObjectCommandRequest, DownloadObjectCommandResponse>
	{
		#region Fields

		private readonly IObjectOperationsService _objectOperationsService;

		private readonly IRemediationRetryPolicy<ObjectDownloadException> _retryPolicy;

		#endregion Fields

		#region Constructors

		public DownloadObjectCommandHandler(
			IObjectOperationsService objectOperationsService,
			IRemediationRetryPolicy<ObjectDownloadException> retryPolicy)
		{
			_objectOperationsService =
				objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
			_retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
		}

		#endregion Constructors

		#region Methods

		public async Task<DownloadObjectCommandResponse> Handle(
			DownloadObjectCommandRequest request,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			try
			{
				var stream = await _retryPolicy
					.CreateRetryPolicy()
					.ExecuteAsync(
						async (_, token) =>
						{
							// Checked per attempt so no new download starts after cancellation.
							token.ThrowIfCancellationRequested();
							// The lookup uses the download information, the object's name and the
							// storage id; the stream from the successful attempt becomes the
							// result.
							return await _objectOperationsService.GetStream(
									request.DownloadObjectInformation,
									request.ObjectMessage.Name,
									request.Storage.Id,
									token)
								.ConfigureAwait(false);
						},
						new RemediationRetryContext(request.ObjectMessage),
						cancellationToken)
					.ConfigureAwait(false);

				return new DownloadObjectCommandResponse
				{
					RemediationResult = RemediationResult.Success, DownloadStream = stream
				};
			}
			catch (ObjectDownloadException ex)
			{
				// DownloadStream keeps its Stream.Null default here, so the caller can still
				// dispose the response.
				return new DownloadObjectCommandResponse
				{
					RemediationResult = RemediationResult.Failed, Exception = ex
				};
			}
		}

		#endregion Methods
	}

	#endregion Classes
}
