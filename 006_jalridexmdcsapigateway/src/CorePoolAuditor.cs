/*
 * Turns core pool add, update and delete command responses into CorePoolLog results and sends
 * them, with the response's pool and the acting user, to the core pool log service. Every mapped
 * outcome is logged, failures included. A result value with no mapping throws
 * ArgumentOutOfRangeException before anything is written.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// AuditorBase receives the user from the constructor and exposes it as CurrentUser, which every
/// log call here passes on.
/// </summary>
internal sealed class CorePoolAuditor : AuditorBase, ICorePoolAuditor
{
    private readonly ICorePoolLogService _corePoolLogService;

    internal CorePoolAuditor(ICorePoolLogService corePoolLogService, User currentUser)
        :base(currentUser)
    {
        _corePoolLogService = corePoolLogService ?? throw new ArgumentNullException(nameof(corePoolLogService));
    }
    public async Task LogAddCorePool(AddCorePoolCommandResponse addCorePoolCommandResponse, CancellationToken cancellationToken = default)
    {
        // Checked before mapping, so a cancelled call neither throws a mapping error nor writes an
        // entry.
        cancellationToken.ThrowIfCancellationRequested();

        // Add, update and delete failures map to separate result values (for example
        // FailedToAddCorePool, FailedToUpdateCorePool and FailedToDeleteCorePool) so the log
        // can show which operation failed.
        var result = addCorePoolCommandResponse.Result switch
        {
            AddCorePoolCommandResponse.ResultType.Success                           => CorePoolLog.CorePoolLogResult.Success,
            AddCorePoolCommandResponse.ResultType.FailedToAddCorePool               => CorePoolLog.CorePoolLogResult.FailedToAddCorePool,
            AddCorePoolCommandResponse.ResultType.FailedToAddCorePoolNameAlreadyExists=> CorePoolLog.CorePoolLogResult.FailedToAddCorePoolNameAlreadyExists,
            _ => throw new ArgumentOutOfRangeException(nameof(addCorePoolCommandResponse.Result)),
        };
        // The pool logged is whatever the response carries, even when the add failed, for example
        // because the name already exists.
        await _corePoolLogService.LogAddCorePool(addCorePoolCommandResponse.CorePool, CurrentUser, result, cancellationToken).ConfigureAwait(false);
    }

    public async Task LogUpdateCorePool(UpdateCorePoolCommandResponse updateCorePoolCommandResponse, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Example: FailedToUpdateCorePoolNameAlreadyExists maps to
        // CorePoolLogResult.FailedToUpdateCorePoolNameAlreadyExists. A ResultType added to the
        // response without an arm here makes this method throw ArgumentOutOfRangeException instead
        // of logging.
        var result = updateCorePoolCommandResponse.Result switch
        {
            UpdateCorePoolCommandResponse.ResultType.Success                                => CorePoolLog.CorePoolLogResult.Success,
            UpdateCorePoolCommandResponse.ResultType.FailedToUpdateCorePool                 => CorePoolLog.CorePoolLogResult.FailedToUpdateCorePool,
            UpdateCorePoolCommandResponse.ResultType.FailedToUpdateCorePoolNameAlreadyExists=> CorePoolLog.CorePoolLogResult.FailedToUpdateCorePoolNameAlreadyExists,
            _ => throw new ArgumentOutOfRangeException(nameof(updateCorePoolCommandResponse.Result)),
        };
        
        await _corePoolLogService.LogUpdateCorePool(updateCorePoolCommandResponse.CorePool, CurrentUser, result, cancellationToken).ConfigureAwait(false);
    }

    public async Task LogDeleteCorePool(DeleteCorePoolCommandResponse deleteCorePoolCommandResponse, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The names differ between the two enums here: FailedCorePoolIsInUse becomes
        // FailedToDeleteCorePoolIsInUse, and FailedCorePoolNotFound becomes
        // FailedToDeleteCorePoolNotFound.
        var result = deleteCorePoolCommandResponse.Result switch
        {
            DeleteCorePoolCommandResponse.ResultType.Success                                               => CorePoolLog.CorePoolLogResult.Success,
            DeleteCorePoolCommandResponse.ResultType.FailedToDeleteCorePool                                => CorePoolLog.CorePoolLogResult.FailedToDeleteCorePool,
            DeleteCorePoolCommandResponse.ResultType.FailedCorePoolIsInUse                                 => CorePoolLog.CorePoolLogResult.FailedToDeleteCorePoolIsInUse,
            DeleteCorePoolCommandResponse.ResultType.FailedCorePoolNotFound                                => CorePoolLog.CorePoolLogResult.FailedToDeleteCorePoolNotFound,
            DeleteCorePoolCommandResponse.ResultType.FailedToDeleteCorePoolCouldNotRemoveAssociatedServers => CorePoolLog.CorePoolLogResult.FailedToDeleteCorePoolCouldNotRemoveAssociatedServers,
            _ => throw new ArgumentOutOfRangeException(nameof(deleteCorePoolCommandResponse.Result)),
        };

        // A delete is written through LogRemoveCorePool, not through a method named for delete.
        await _corePoolLogService.LogRemoveCorePool(deleteCorePoolCommandResponse.CorePool, CurrentUser, result, cancellationToken).ConfigureAwait(false);
    }
}
