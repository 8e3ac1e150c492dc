/*
 * Moves an object into SMB storage. It sends a download request through the mediator, then an
 * upload of that stream to the destination. It then uses two event bus RPCs to find the object's
 * identity record and record a Moved action with the new path. The steps run in strict order, and
 * the first failed download or upload stops the chain with that step's exception. A failed
 * identity lookup is reported as Failed before any update is sent.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using JetBrains.Annotations;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System;
using System.Threading;
using System.Threading.Tasks;

#endregion

	#region Classes

	[UsedImplicitly]
	internal class MoveObjectCommandHandler : IRequestHandler<MoveObjectCommandRequest, MoveObjectCommandResponse>
	{
		#region Fields

		private readonly IMediator _mediator;

		private readonly IEventBusService _eventBusService;

		#endregion Fields

		#region Constructors

		public MoveObjectCommandHandler(IMediator mediator, IEventBusService eventBusService)
		{
			_mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
			_eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
		}

		#endregion Constructors

		#region Methods

		public async Task<MoveObjectCommandResponse> Handle(
			MoveObjectCommandRequest request,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// The await-using keeps the downloaded stream open until Handle returns, which covers
			// the upload that reads it, and then disposes it.
			await using var downloadObjectCommandResponse = await _mediator.Send(
				new DownloadObjectCommandRequest(
					request.SourceStorage,
					request.SourceObject,
					request.ObjectDownloadInformation
				),
				cancellationToken).ConfigureAwait(false);

			// Any result other than Success, not just Failed, ends the move before anything is
			// uploaded.
			if (downloadObjectCommandResponse.RemediationResult != RemediationResult.Success)
			{
				return new MoveObjectCommandResponse
				{
					RemediationResult = RemediationResult.Failed,
					Exception = downloadObjectCommandResponse.Exception
				};
			}

			// Uploads under the source object's name to the destination storage, using the
			// destination account.
			var uploadResult = await _mediator.Send(
				new UploadObjectCommandRequest(
					downloadObjectCommandResponse.DownloadStream,
					request.SourceObject,
					request.DestinationStorage,
					request.SourceObject.Name,
					request.SourceStorage) { Account = request.DestinationAccount },
				cancellationToken).ConfigureAwait(false);

			if (uploadResult.RemediationResult != RemediationResult.Success)
			{
				return new MoveObjectCommandResponse
				{
					RemediationResult = RemediationResult.Failed,
					Exception = uploadResult.Exception
				};
			}

			// The identity is looked up by original path, hash, source storage id, processing type
			// and last-modified time of the source object.
			var getObjectIdentityDbResponse = await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(
				new ObjectIdentityDbRpcEvent(
					ObjectIdentityDbEventType.GetObjectIdentity,
					JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(
						new ObjectIdentityQueryData(
							request.OriginalObjectPath,
							request.SourceObject.Hash,
							request.SourceStorage.Id,
							request.Scan.GetProcessingType(),
							request.SourceObject.LastModified)
					))),
				cancellationToken).ConfigureAwait(false);

			// A non-success lookup becomes a Failed result whose exception is an
			// ArgumentNullException naming the original path.
			if (getObjectIdentityDbResponse.Result != RpcResponse.ResultType.Success)
			{
				return new MoveObjectCommandResponse
				{
					RemediationResult = RemediationResult.Failed,
					Exception = new ArgumentNullException(
						nameof(getObjectIdentityDbResponse),
						"Object identity missing for " + request.OriginalObjectPath
					)
				};
			}

			await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(
					ObjectIdentityDbEventType.UpdateObjectIdentityActions,
					JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(new UpdateObjectIdentityActionsDbRequest(
						getObjectIdentityDbResponse.ObjectIdentityId,
						new RemediationDetails(DateTime.UtcNow, uploadResult.UploadObjectResult!.Path, IdentityActionRemediationType.Moved)))),
				cancellationToken)
				.ConfigureAwait(false);

			return new MoveObjectCommandResponse { RemediationResult = RemediationResult.Success };
		}

		#endregion Methods
	}

	#endregion Classes
}
