/*
 * Runs the add, update and delete workflows for storages as chains of mediator requests and
 * provider calls. Any step can stop the chain with a typed failure result that carries a
 * localization key and message. Add builds the storage from the request, then checks the core
 * pool, identity, connection and user limit before persisting it and publishing an added
 * notification. Update loads the stored record, checks that the request's protocol matches it,
 * then amends, rechecks and replaces it. Delete loads the record, sends a clean command, deletes
 * it and then publishes notifications. StoragePipelineChecks holds the core pool test that add and
 * update share.
 */
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IAddStoragePipeline
    {
        Task<AddStorageCommandResponse> Handle(AddStorageCommandRequest request, CancellationToken cancellationToken = default);
    }

    public interface IUpdateStoragePipeline
    {
        Task<UpdateStorageCommandResponse> Handle(UpdateStorageCommandRequest request, CancellationToken cancellationToken = default);
    }

    public interface IDeleteStoragePipeline
    {
        Task<DeleteStorageCommandResponse> Handle(DeleteStorageCommandRequest request, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Create (credentials check), core pool, identity, connection test, user limit, persist, then announce.
    /// </summary>
    internal sealed class AddStoragePipeline : IAddStoragePipeline
    {
        private readonly IMediator _mediator;

        public AddStoragePipeline(IMediator mediator) =>
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

        public async Task<AddStorageCommandResponse> Handle(AddStorageCommandRequest request, CancellationToken cancellationToken = default)
        {
            // The create step turns the request into a Storage, and every later step works on this
            // same object. Any failure before the persist step returns without saving, so nothing
            // is stored unless all checks pass.
            var created = await _mediator.Send(CreateStorageCommandRequestConverter.Convert(request), cancellationToken).ConfigureAwait(false);
            var storage = created.Storage;

            // An empty core pool fails early. A storage without a core pool id passes, as
            // IsCorePoolEmpty returns false for it.
            if (await StoragePipelineChecks.IsCorePoolEmpty(_mediator, storage, cancellationToken).ConfigureAwait(false))
            {
                return Failed(AddStorageCommandResponse.ResultType.FailedAssociatedCorePoolIsEmpty,
                    UiLocalizationKey.AddStorage.FailedAssociatedCorePoolIsEmpty, UiLocalizationMessage.AddStorage.FailedAssociatedCorePoolIsEmpty);
            }

            // Refuses a storage that the identity query reports as already existing.
            var identity = await _mediator.Send(new StorageIdentityCheckQueryRequest { Storage = storage }, cancellationToken).ConfigureAwait(false);
            if (identity.DoesStorageAlreadyExist)
            {
                return Failed(AddStorageCommandResponse.ResultType.FailedStorageWithSameNameExists,
                    UiLocalizationKey.AddStorage.FailedStorageWithSameConfigurationExists, UiLocalizationMessage.AddStorage.FailedStorageWithSameConfigurationExists);
            }

            // The connection test is built from the whole create response, not just the storage.
            // Its own key and message are passed to the caller unchanged.
            var validation = await _mediator.Send(ValidateStorageCommandRequestConverter.Convert(created), cancellationToken).ConfigureAwait(false);
            if (validation.Result != StorageValidationResult.ResultType.Success)
            {
                return Failed(AddStorageCommandResponse.ResultType.FailedToTestStorage, validation.ResponseKey, validation.ResponseMessage);
            }

            // The user limit is checked only after the connection test succeeds, so this failure
            // is reported only for storages that are otherwise valid.
            var userLimit = await _mediator.Send(new UserLimitExceededQueryRequest { Storage = storage }, cancellationToken).ConfigureAwait(false);
            if (userLimit.IsExceeded)
            {
                return Failed(AddStorageCommandResponse.ResultType.FailedToAddStorage,
                    UiLocalizationKey.AddStorage.FailedUserLimitExceeded, UiLocalizationMessage.AddStorage.FailedUserLimitExceeded);
            }

            var persisted = await _mediator.Send(new PersistStorageCommandRequest { Storage = storage }, cancellationToken).ConfigureAwait(false);
            // A persistence failure keeps the store's own key and message but reports the generic
            // FailedToAddStorage result.
            if (persisted.Result != PersistStorageCommandResponse.ResultType.Success)
            {
                return Failed(AddStorageCommandResponse.ResultType.FailedToAddStorage, persisted.ResponseKey, persisted.ResponseMessage);
            }

            // Published only after persisting succeeded, so the notification is never raised for a
            // storage that was not saved.
            await _mediator.Publish(new NewStorageAddedNotification { StorageId = storage.Id }, cancellationToken).ConfigureAwait(false);

            return new AddStorageCommandResponse
            {
                Result = AddStorageCommandResponse.ResultType.Success,
                ResponseKey = RestResponse.Success.ResponseKey,
                ResponseMessage = RestResponse.Success.ResponseMessage,
                Storage = storage
            };
        }

        /// <summary>
        /// Failure responses never carry a Storage; only the success path sets it.
        /// </summary>
        private static AddStorageCommandResponse Failed(AddStorageCommandResponse.ResultType result, string key, string message) =>
            new() { Result = result, ResponseKey = key, ResponseMessage = message };
    }

    /// <summary>
    /// Amend (credentials check) the stored storage, core pool, connection test, then replace it.
    /// </summary>
    internal sealed class UpdateStoragePipeline : IUpdateStoragePipeline
    {
        private readonly IMediator _mediator;
        private readonly IStorageProvider _storageProvider;

        public UpdateStoragePipeline(IMediator mediator, IStorageProvider storageProvider)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        }

        public async Task<UpdateStorageCommandResponse> Handle(UpdateStorageCommandRequest request, CancellationToken cancellationToken = default)
        {
            // Null from the provider means the id is unknown. Every update failure reports the
            // generic error key and message, except a failed connection test.
            var existing = await _storageProvider.GetById(request.StorageId, cancellationToken).ConfigureAwait(false);
            if (existing == null)
            {
                return Failed(UpdateStorageCommandResponse.ResultType.FailedStorageNotFound, RestResponse.Error);
            }

            // The request subtype must map to the stored protocol. For example, an
            // UpdateSmbStorageCommandRequest against a stored storage with the AwsSdk protocol is
            // refused here, before any amendment.
            if (existing.StorageType.ProtocolType != ProtocolOf(request))
            {
                return Failed(UpdateStorageCommandResponse.ResultType.FailedWrongStorageType, RestResponse.Error);
            }

            // The amend command is built from both the request and the existing record. The
            // existing record is kept so it can be returned as OldStorage.
            var amended = await _mediator.Send(AmendExistingStorageCommandRequestConverter.Convert(request, existing), cancellationToken).ConfigureAwait(false);

            if (await StoragePipelineChecks.IsCorePoolEmpty(_mediator, amended.Storage, cancellationToken).ConfigureAwait(false))
            {
                return Failed(UpdateStorageCommandResponse.ResultType.FailedAssociatedCorePoolIsEmpty, RestResponse.Error);
            }

            var validation = await _mediator.Send(ValidateStorageCommandRequestConverter.Convert(amended), cancellationToken).ConfigureAwait(false);
            if (validation.Result != StorageValidationResult.ResultType.Success)
            {
                // Unlike the other failures, this one passes the validation result itself, so its
                // own key and message reach the caller.
                return Failed(UpdateStorageCommandResponse.ResultType.FailedToTestStorage, validation);
            }

            // Replace is keyed on the existing id, so the amended storage takes the stored
            // record's place. False means nothing was replaced, and the update fails.
            if (!await _storageProvider.Replace(existing.Id, amended.Storage, cancellationToken).ConfigureAwait(false))
            {
                return Failed(UpdateStorageCommandResponse.ResultType.FailedToUpdateStorage, RestResponse.Error);
            }

            // Returning both versions gives callers the old and new pair that
            // UpdateOtherStoragesCommandFactory.CreateForUpdate takes.
            return new UpdateStorageCommandResponse
            {
                Result = UpdateStorageCommandResponse.ResultType.Success,
                ResponseKey = RestResponse.Success.ResponseKey,
                ResponseMessage = RestResponse.Success.ResponseMessage,
                Storage = amended.Storage,
                OldStorage = existing
            };
        }

        /// <summary>
        /// Maps each concrete update request to the protocol its storage must have. An unknown
        /// subtype throws instead of returning a failure response.
        /// </summary>
        private static StorageProtocolType ProtocolOf(UpdateStorageCommandRequest request) => request switch
        {
            UpdateAwsStorageCommandRequest => StorageProtocolType.AwsSdk,
            UpdateAzureBlobStorageCommandRequest => StorageProtocolType.AzureBlobSdk,
            UpdateBoxStorageCommandRequest => StorageProtocolType.BoxSdk,
            UpdateOneDriveStorageCommandRequest => StorageProtocolType.GraphSdk,
            UpdateSmbStorageCommandRequest => StorageProtocolType.Smb,
            _ => throw new ArgumentOutOfRangeException(nameof(request))
        };

        private static UpdateStorageCommandResponse Failed(UpdateStorageCommandResponse.ResultType result, RestResponse reason) =>
            new() { Result = result, ResponseKey = reason.ResponseKey, ResponseMessage = reason.ResponseMessage };
    }

    /// <summary>
    /// Deletes the storage and announces it, so its scans and schedules are removed elsewhere.
    /// </summary>
    internal sealed class DeleteStoragePipeline : IDeleteStoragePipeline
    {
        private readonly IMediator _mediator;
        private readonly IStorageProvider _storageProvider;

        public DeleteStoragePipeline(IMediator mediator, IStorageProvider storageProvider)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        }

        public async Task<DeleteStorageCommandResponse> Handle(DeleteStorageCommandRequest request, CancellationToken cancellationToken = default)
        {
            // A missing storage returns NotFound with no Storage set.
            var storage = await _storageProvider.GetById(request.StorageId, cancellationToken).ConfigureAwait(false);
            if (storage == null)
            {
                return new DeleteStorageCommandResponse { Result = DeleteStorageCommandResponse.ResultType.NotFound };
            }

            // The clean command is sent before the record is deleted, and its response is ignored,
            // so it has already run even when the delete below fails.
            await _mediator.Send(new CleanEventBridgeTerraformEnvCommandRequest { StorageId = storage.Id }, cancellationToken).ConfigureAwait(false);
            // When deletion fails, the loaded storage is still returned with Error and no
            // notifications are published.
            if (!await _storageProvider.Delete(storage.Id, cancellationToken).ConfigureAwait(false))
            {
                return new DeleteStorageCommandResponse { Result = DeleteStorageCommandResponse.ResultType.Error, Storage = storage };
            }

            // Both notifications are published only after a successful delete. The second carries
            // only the storage type, not the id.
            await _mediator.Publish(new StorageDeletedNotification { StorageId = storage.Id }, cancellationToken).ConfigureAwait(false);
            await _mediator.Publish(new RefreshStorageLicenseNotification { StorageType = storage.StorageType }, cancellationToken).ConfigureAwait(false);

            return new DeleteStorageCommandResponse { Result = DeleteStorageCommandResponse.ResultType.Success, Storage = storage };
        }
    }

    internal static class StoragePipelineChecks
    {
        /// <summary>
        /// Returns false without any query when the storage has no scan config or its core pool id
        /// is null or empty. For example, a null ScanConfig gives a null corePoolId, and the check
        /// passes. Otherwise the answer comes from the CorePoolEmptyQueryRequest.
        /// </summary>
        internal static async Task<bool> IsCorePoolEmpty(IMediator mediator, Storage storage, CancellationToken cancellationToken)
        {
            var corePoolId = storage.ScanConfig?.CorePoolId;
            if (string.IsNullOrEmpty(corePoolId))
            {
                return false;
            }

            var response = await mediator.Send(new CorePoolEmptyQueryRequest { CorePoolId = corePoolId }, cancellationToken).ConfigureAwait(false);
            return response.IsEmpty;
        }
    }
}
