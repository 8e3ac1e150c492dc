/*
 * Propagates a storage update into move/copy remediation configs by calling
 * MoveCopyRemediationConfigUpdater.Update. It passes the storage id, a predicate that picks
 * configs whose destination storage Id equals that id, a builder for the replacement config, and
 * the label "Storage". The replacement config takes the new storage and copies the account
 * information, UserId and KeepFolderStructure from the old config. The handler returns Success
 * once the updater finishes, and any exception from the updater propagates.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    internal sealed class StorageUpdatedNotificationHandler(MoveCopyRemediationConfigUpdater moveCopyRemediationConfigUpdater)
        : IRequestHandler<StorageUpdatedNotificationCommand, StorageUpdatedNotificationResponse>
    {
        public async Task<StorageUpdatedNotificationResponse> Handle(StorageUpdatedNotificationCommand request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await moveCopyRemediationConfigUpdater.Update(
                request.StorageId,
                config => config.DestinationStorageInformation.Id == request.StorageId,
                config => new MoveCopyRemediationConfigDto
                {
                    DestinationStorageInformation = request.Storage,
                    DestinationAccountInformation = config.DestinationAccountInformation,
                    UserId = config.UserId,
                    KeepFolderStructure = config.KeepFolderStructure,
                },
                "Storage",
                cancellationToken
            );

            return new StorageUpdatedNotificationResponse
            {
                Result = HandlerResponse.ResultType.Success
            };
        }
    }
}
