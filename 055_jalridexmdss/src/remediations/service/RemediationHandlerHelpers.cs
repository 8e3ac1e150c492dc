/*
 * Provides the steps that remediation handlers share: looking up storages, checking whether a move
 * or copy destination still exists, publishing the pre-process RPC, and marking an action as not
 * applicable. Each method is static and receives the providers and event bus it needs from its
 * caller. The pre-process event depends on a private mapping from remediation type and handling
 * type to a single action type.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service;

internal static class RemediationHandlerHelpers
{
    /// <exception cref="MissingDbRecordException">The storage is not found.</exception>
    public static async Task<NewStorage> GetStorageById(IReadCachedProvider<NewStorage> storageCachedProvider,
        string storageId, string remediationTypeString, CancellationToken cancellationToken)
        => await storageCachedProvider.GetById(storageId, cancellationToken)
           ?? throw new MissingDbRecordException(
               $"Failed to process {remediationTypeString} file remediation because db record is missing: Storage with ID {storageId}",
               MissingPrerequisite.Storage);

    /// <summary>
    /// Move and copy need their destination storage; it counts as disabled when it no longer
    /// exists. Other handling types have no destination.
    /// </summary>
    public static async Task<bool> IsDestinationStorageDisabled(RemediationDataContextBase remediationDataContext,
        IReadCachedProvider<NewStorage> storageCachedProvider, string remediationTypeString,
        CancellationToken cancellationToken)
    {
        // Keep, Delete and any other handling type have no destination, so they are never reported
        // as disabled.
        if (remediationDataContext.Remediation.HandlingType is not (RemediationHandlingType.Move or RemediationHandlingType.Copy))
        {
            return false;
        }

        // The configuration is parsed on every call. A missing config, missing destination
        // information or missing id leaves destinationId null.
        var destinationId = JsonParser<MoveCopyRemediationConfigDto>
            .Deserialize(remediationDataContext.Remediation.Configuration)?.DestinationStorageInformation?.Id;
        // A null id counts as disabled, the same as an id the cache cannot find. For example, a
        // Copy whose config has no DestinationStorageInformation returns true without calling the
        // provider.
        return destinationId is null || await storageCachedProvider.GetById(destinationId, cancellationToken) is null;
    }

    public static async Task<RemediationActionPreProcessRpcResponse> PublishPreProcessEvent(FileDto file,
        NewStorage storage, RemediationDataContextBase remediationDataContext, ScanDto scan, string scanMetadata,
        string sourceStorageMetadata, string sourceAccountMetadata, IEventBusService eventBusService,
        IEventBusTenantProvider eventBusTenantProvider, RemediationType remediationType,
        CancellationToken cancellationToken)
    {
        // The action type is derived here, so callers only pass the remediation type and never
        // compute the action themselves.
        var preProcessEvent = RemediationActionPreProcessRpcEventFactory.Create(file, storage, scan, scanMetadata,
            sourceStorageMetadata, sourceAccountMetadata,
            GetActionType(remediationType, remediationDataContext.Remediation.HandlingType), eventBusTenantProvider.TenantId);
        // This is a request/response call: it waits for the pre-process result instead of
        // returning once the event is sent.
        return await eventBusService.PublishRpc<RemediationActionPreProcessRpcEvent, RemediationActionPreProcessRpcResponse>(
            preProcessEvent, cancellationToken);
    }

    /// <summary>
    /// Every handling type other than Move or Copy falls to the Keep variant, Delete included. For
    /// example, (BlockedFileRemediation, Delete) gives KeepBlocked. Any remediation type not listed
    /// takes the Sanitized actions, so (Sanitized, Move) gives MoveSanitized.
    /// </summary>
    private static RemediationActionType GetActionType(RemediationType remediationType, RemediationHandlingType handlingType) =>
        (remediationType, handlingType) switch
        {
            (RemediationType.BlockedFileRemediation, RemediationHandlingType.Move) => RemediationActionType.MoveBlocked,
            (RemediationType.BlockedFileRemediation, RemediationHandlingType.Copy) => RemediationActionType.CopyBlocked,
            (RemediationType.BlockedFileRemediation, _) => RemediationActionType.KeepBlocked,
            (RemediationType.AllowedFileRemediation, RemediationHandlingType.Move) => RemediationActionType.MoveAllowed,
            (RemediationType.AllowedFileRemediation, RemediationHandlingType.Copy) => RemediationActionType.CopyAllowed,
            (RemediationType.AllowedFileRemediation, _) => RemediationActionType.KeepAllowed,
            (RemediationType.DiscoveredFileRemediation, RemediationHandlingType.Move) => RemediationActionType.MovedDiscovered,
            (RemediationType.DiscoveredFileRemediation, RemediationHandlingType.Copy) => RemediationActionType.CopyDiscovered,
            (RemediationType.DiscoveredFileRemediation, _) => RemediationActionType.KeepDiscovered,
            (_, RemediationHandlingType.Move) => RemediationActionType.MoveSanitized,
            (_, RemediationHandlingType.Copy) => RemediationActionType.CopySanitized,
            _ => RemediationActionType.KeepSanitized
        };

    /// <summary>
    /// Marks the context's action as not applicable and writes it to the status cache.
    /// </summary>
    public static async Task UpdateRemediationActionCannotBeApplied(this RemediationDataContextBase remediationDataContext,
        IRemediationStatusCachedProvider remediationStatusCachedProvider, CancellationToken cancellationToken)
    {
        // The action is changed in place before it is written, so the cache and the caller's
        // context both see CannotBeApplied.
        remediationDataContext.ObjectRemediationAction.ObjectActionState = ObjectActionState.CannotBeApplied;
        // The status is keyed by the action's file id and the remediation type, so each
        // remediation of a file keeps its own entry.
        await remediationStatusCachedProvider.UpdateAction(remediationDataContext.ObjectRemediationAction.FileId,
            remediationDataContext.Remediation.Type, remediationDataContext.ObjectRemediationAction, cancellationToken);
    }
}
