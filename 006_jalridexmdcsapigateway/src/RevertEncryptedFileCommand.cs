/*
 * Starts reverting Deep CDR on one stored file. Execute loads the file and refuses when it is
 * missing or its decrypt status is already InProgress. Otherwise it broadcasts an InProgress
 * decrypt status, publishes RevertEncryptedFileStartEvent with the file and user ids, and returns
 * the file's path. A broadcast failure becomes a FailedToStartDecryption result instead of an
 * exception.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Command class for reverting encrypted Files
    /// </summary>
    internal sealed class RevertEncryptedFileCommand : IRevertEncryptedFileCommand
    {
        /// <summary>
        /// Not null-checked; used as given for the lookup, the broadcast and the event.
        /// </summary>
        private readonly string _fileId;
        /// <summary>
        /// Not checked here; it only travels in the published event.
        /// </summary>
        private readonly string _userId;
        private readonly IEventBusService _eventBus;
        private readonly ICdrRevertBroadcaster _cdrRevertBroadcaster;
        private readonly IFileProvider _fileProvider;

        /// <summary>
        /// Constructs the RevertEncryptedFileCommand object
        /// </summary>
        ///<exception cref="ArgumentNullException"></exception>
        public RevertEncryptedFileCommand(IEventBusService eventBus, ICdrRevertBroadcaster cdrRevertBroadcaster,
            IFileProvider fileProvider, string fileId, string userId)
        {
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _cdrRevertBroadcaster = cdrRevertBroadcaster ?? throw new ArgumentNullException(nameof(cdrRevertBroadcaster));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _fileId = fileId;
            _userId = userId;
        }

        /// <summary>
        /// Executes the RevertEncryptedFileCommand
        /// </summary>
        /// <param name="cancellationToken">token to be notified when to stop processing the command due to a timeout</param>
        /// <returns>status of the revert</returns>
        public async Task<RevertEncryptedFileStartDto> Execute(CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before the database is touched.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // A missing record returns a FailedFileNotFound result rather than throwing.
                var file = await _fileProvider.GetById(_fileId, cancellationToken).ConfigureAwait(false);
                if (file == null)
                {
                    return new RevertEncryptedFileStartDto
                    {
                        Result = RevertEncryptedFileStartDto.ResultType.FailedFileNotFound,
                        ResponseKey = "REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_FILE_NOT_FOUND",
                        ResponseMessage = "Failed to revert Deep CDR. This file does not exist in our records anymore"
                    };
                }
                
                // Guards against starting a second revert while one is running. Nothing in this
                // method writes the status to the stored record.
                if (file.Remediation.DeepCdr.DecryptStatus == DecryptStatus.InProgress)
                {
                    return new RevertEncryptedFileStartDto
                    {
                        Result = RevertEncryptedFileStartDto.ResultType.FailedFileDecrypting,
                        ResponseKey = "REST_API_MSG_FAILED_FILE_IS_DECRYPTING",
                        ResponseMessage = "File is already decrypting."
                    };
                }
                
                // The broadcast comes before the publish, so if it throws
                // CdrRevertBroadcastException no revert event is sent.
                await _cdrRevertBroadcaster.SendDecryptStatus(new FileDecryptionSignalREvent{FileId = _fileId,
                    DecryptStatus = DecryptStatus.InProgress}, cancellationToken).ConfigureAwait(false);
                // Exceptions from publishing are not caught here, even though InProgress has
                // already been broadcast.
                await _eventBus.Publish(new RevertEncryptedFileStartEvent { FileId = _fileId, UserId = _userId },
                    cancellationToken).ConfigureAwait(false);
                // Success carries the stored file path and no response key or message.
                return new RevertEncryptedFileStartDto
                {
                    Result = RevertEncryptedFileStartDto.ResultType.Success,
                    FilePathToRevert = file.Path
                };
            }
            catch(CdrRevertBroadcastException)
            {
                // Only broadcaster failures are mapped to this response; other exceptions
                // propagate.
                return new RevertEncryptedFileStartDto
                {
                    Result = RevertEncryptedFileStartDto.ResultType.FailedToStartDecryption,
                    ResponseKey = "REST_API_MSG_FAILED_TO_START_DECRYPTION",
                    ResponseMessage = "Decryption could not be started for this file."
                };
            }
        }
    }
}
