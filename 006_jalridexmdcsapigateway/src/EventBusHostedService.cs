/*
 * When the host starts, subscribes to the event raised once an encrypted-file revert finishes, and
 * relays each result in two ways. The handler turns the event's Result into a message key and
 * readable text. It then publishes an audit notification through MediatR for the requesting user.
 * Last, it pushes the file's decrypt status through the broadcaster. StopAsync only logs, and the
 * subscription made in StartAsync is the only link between the bus and the handler.
 */
using Microsoft.Extensions.Hosting;
using MediatR;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class EventBusHostedService : IHostedService
    {
        private readonly ILogger<EventBusHostedService> _logger;

        /// <summary>
        /// Source of the completion events; the service subscribes to it once, in StartAsync.
        /// </summary>
        private readonly IEventBusService _eventBus;

        /// <summary>
        /// Receives the SignalR event that the handler builds for each completion.
        /// </summary>
        private readonly ICdrRevertBroadcaster _cdrRevertBroadcaster;

        private readonly IMediator _mediator;

        public EventBusHostedService(
            ILogger<EventBusHostedService> logger,
            IEventBusService eventBus,
            ICdrRevertBroadcaster cdrRevertBroadcaster,
            IMediator mediator)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _cdrRevertBroadcaster = cdrRevertBroadcaster ?? throw new ArgumentNullException(nameof(cdrRevertBroadcaster));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// Runs once at host start. A failure while subscribing propagates out of this method, so
        /// the success log below is written only after the subscription is in place.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _eventBus.SubscribeToRevertEncryptedFileCompleteEvent(RevertEncryptedFileCompleteHandler, cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Subscribed to revert encrypted file complete event.");
        }

        /// <summary>
        /// Only logs the stop and then completes synchronously.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            _logger.LogInformation("Event bus hosted service is stopped.");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called by the event bus for each completion event. It builds the result DTO, audits it,
        /// and then broadcasts the status.
        /// </summary>
        private async Task RevertEncryptedFileCompleteHandler(RevertEncryptedFileCompleteEvent revertEncryptedFileCompleteEvent, CancellationToken cancellationToken)
        {
            // Stops before building anything if the token is already cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            // Both switches must list the same Result values. A value missing from either switch
            // falls to the default arm, which throws ArgumentOutOfRangeException before anything
            // is published or broadcast. Success maps to an empty key and an empty message. For
            // example, FailedToDecryptFile yields the FILE_DECRYPTION_FAILED key and text that
            // points the user to the logs.
            var revertEncryptedFileDto = new RevertEncryptedFileDto
            {
                Result = revertEncryptedFileCompleteEvent.Result,
                ResponseKey = revertEncryptedFileCompleteEvent.Result switch
                {
                    Result.Success => string.Empty,
                    Result.FailedFileNotFound => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_FILE_NOT_FOUND",
                    Result.FailedScanNotFound => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_SCAN_NOT_FOUND",
                    Result.FailedStorageNotFound => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_STORAGE_NOT_FOUND",
                    Result.FailedFileNotSanitized => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_FILE_NOT_SANITIZED",
                    Result.FailedFileNotEncrypted => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_FILE_NOT_ENCRYPTED",
                    Result.FailedToDownloadEncryptedFile => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_ENCRYPTED_FILE_DOWNLOAD_FAILED",
                    Result.FailedToRenameEncryptedFile => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_ENCRYPTED_FILE_RENAME_FAILED",
                    Result.FailedToDecryptFile => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_FILE_DECRYPTION_FAILED",
                    Result.FailedToDeleteEncryptedFile => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_ENCRYPTED_FILE_DELETION_FAILED",
                    Result.FailedToUploadDecryptedFile => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_DECRYPTED_FILE_UPLOAD_FAILED",
                    Result.FailedToCopyFileMetadata => "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_METADATA_COPY_FAILED",
                    _ => throw new ArgumentOutOfRangeException(nameof(revertEncryptedFileCompleteEvent.Result)),
                },
                ResponseMessage = revertEncryptedFileCompleteEvent.Result switch
                {
                    Result.Success => string.Empty,
                    Result.FailedFileNotFound => "Failed to revert Deep CDR. This file does not exist in our records anymore",
                    Result.FailedScanNotFound => "Failed to revert Deep CDR. This scan does not exist in our records anymore",
                    Result.FailedStorageNotFound => "Failed to revert Deep CDR. This storage does not exist in our records anymore",
                    Result.FailedFileNotSanitized => "Failed to revert Deep CDR. This file does not appear to be sanitized",
                    Result.FailedFileNotEncrypted => "Failed to revert Deep CDR. The original file was not encrypted so it's not possible to revert Deep CDR for this file",
                    Result.FailedToDownloadEncryptedFile => "Failed to revert Deep CDR. Unable to download the encrypted file from the storage. Please try again.",
                    Result.FailedToRenameEncryptedFile => "Failed to revert Deep CDR. Unable to rename encrypted file from the storage. Please try again.",
                    Result.FailedToDecryptFile => "Failed to revert Deep CDR. An issue prevents file decryption. Please check the logs for more information.",
                    Result.FailedToDeleteEncryptedFile => "Failed to revert Deep CDR. Unable to find the encrypted file in the storage. This can happen if the file was removed.",
                    Result.FailedToUploadDecryptedFile => "Failed to revert Deep CDR. Unable to upload the decrypted file. Please try again.",
                    Result.FailedToCopyFileMetadata => "Failed to revert Deep CDR. Unable to copy metadata from encrypted file to decrypted file. Please try again.",
                    _ => throw new ArgumentOutOfRangeException(nameof(revertEncryptedFileCompleteEvent.Result)),
                },
                RevertedFilePath = revertEncryptedFileCompleteEvent.FilePath,
            };

            // The file id and decrypt status are sent for every outcome, success included.
            FileDecryptionSignalREvent signalREvent = new()
            {
                FileId = revertEncryptedFileCompleteEvent.FileId,
                DecryptStatus = revertEncryptedFileCompleteEvent.DecryptStatus
            };

            // The result DTO, with its key and message, is attached only on failure, so a
            // successful revert reaches clients with just the status.
            if (revertEncryptedFileDto.Result != Result.Success)
            {
                signalREvent.RevertEncryptedFileDto = revertEncryptedFileDto;
            }

            // The audit notification is published first; if publishing throws, the broadcast below
            // does not happen.
            await _mediator.Publish(new RevertEncryptedFileNotification
            {
                RevertEncryptedFileDto = revertEncryptedFileDto,
                RequestUserId = revertEncryptedFileCompleteEvent.UserId
            }, cancellationToken).ConfigureAwait(false);

            await _cdrRevertBroadcaster.SendDecryptStatus(signalREvent, cancellationToken).ConfigureAwait(false);
        }
    }
}
