/*
 * Decides whether a quarantined, encrypted object can be decrypted and starts the decryption by
 * publishing a triggered-action start event. An object counts as encrypted only when it has a
 * revert-encryption triggered action and a successful quarantine action; that triggered action's
 * status then selects the result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.models;

namespace jalridex.mdss.remediations.service
{
	internal sealed class RevertEncryptionHandler : IRevertEncryptedObjectHandler
    {
        private readonly IEventBusService _eventBusService;

        public RevertEncryptionHandler(IEventBusService eventBusService)
        {
	        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        /// <summary>
        /// ObjectNotEncrypted is returned first; otherwise SUCCESSFUL, IN_PROGRESS and PLANNED map
        /// to already decrypted, in progress and can proceed, and any other status throws
        /// ArgumentOutOfRangeException. Single throws unless exactly one revert-encryption action
        /// exists.
        /// </summary>
        public RevertEncryptionCanDoRemediationResult CanDoRemediation(File file, CancellationToken cancellationToken = default)
        {
	        cancellationToken.ThrowIfCancellationRequested();

            if (!IsObjectEncrypted(file))
            {
                return RevertEncryptionCanDoRemediationResult.ObjectNotEncrypted;
            }

            TriggeredActionStatus revertEncryptionStatus = file.ObjectTriggeredActions.Single(o => o.TriggeredActionType == TriggeredActionType.REVERT_ENCRYPTED_OBJECT).ActionStatus;
            return revertEncryptionStatus switch
            {
                TriggeredActionStatus.SUCCESSFUL => RevertEncryptionCanDoRemediationResult.ObjectAlreadyDecrypted,
                TriggeredActionStatus.IN_PROGRESS => RevertEncryptionCanDoRemediationResult.RevertEncryptionInProgress,
                TriggeredActionStatus.PLANNED => RevertEncryptionCanDoRemediationResult.CanDoRemediation,
                _ => throw new ArgumentOutOfRangeException(nameof(ObjectTriggeredAction.ActionStatus))
            };
        }

        /// <summary>
        /// Publishes the start event without consulting CanDoRemediation; the user id and identity
        /// id travel serialized in the event data.
        /// </summary>
        public async Task RevertEncryption(File file, Scan scan, Storage storage, string userId, string objectIdentityId, CancellationToken cancellationToken = default)
        {
	        cancellationToken.ThrowIfCancellationRequested();

	        await _eventBusService.PublishTriggeredActionStartEvent(
                    new TriggeredActionStartEvent(
                        file.Id,
                        file.JsonSerialize() ?? string.Empty,
                        scan.JsonSerialize() ?? string.Empty,
                        storage.JsonSerialize() ?? string.Empty,
                        ObjectTriggeredActionType.REVERT_ENCRYPTED_OBJECT,
                        new ObjectRevertEncryptionStartEventData(userId, objectIdentityId).JsonSerialize() ?? string.Empty, 
                        storage.StorageType.ProtocolType.Convert()), cancellationToken).ConfigureAwait(false);
        }

        private static bool IsObjectEncrypted(File file)
        {
            if (file.ObjectTriggeredActions.Any(o => o.TriggeredActionType == TriggeredActionType.REVERT_ENCRYPTED_OBJECT))
            {
                // Single below throws if more than one QUARANTINE entry exists; with none, the
                // object counts as not encrypted.
                if (file.ObjectRemediationActions.Any(o => o.ObjectActionType == ObjectActionType.QUARANTINE))
                {
                    return file.ObjectRemediationActions.Single(o => o.ObjectActionType == ObjectActionType.QUARANTINE).ObjectActionState == ObjectActionState.SUCCESSFUL;
                }
            }

            return false;
        }
    }
}
