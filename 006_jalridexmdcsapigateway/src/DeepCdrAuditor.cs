/*
 * Logs the start and the completion of reverting an encrypted file through one log service call,
 * with the user from AuditorBase. The two methods differ in the path they send, how they test for
 * success, and the action value.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class DeepCdrAuditor : AuditorBase, IDeepCdrAuditor
{
    private readonly IDeepCdrLogService _deepCdrLogService;

    internal DeepCdrAuditor(IDeepCdrLogService deepCdrLogService, User currentUser)
        : base(currentUser)
    {
        _deepCdrLogService = deepCdrLogService ?? throw new ArgumentNullException(nameof(deepCdrLogService));
    }

    public async Task LogRevertEncryptedFile(RevertEncryptedFileDto revertEncryptedFileDto,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Success is reduced to a boolean, so every result other than eventbus.Result.Success is
        // logged as a plain failure. Completion logs the reverted path, while the start logs the
        // path to revert.
        await _deepCdrLogService.LogRevertEncryptedFile(revertEncryptedFileDto.RevertedFilePath,
                CurrentUser,
                revertEncryptedFileDto.Result == eventbus.Result.Success,
                DeepCdrLog.DeepCdrLogAction.RevertComplete,
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Records the start of a restore under a separate action (RevertStart), so the
    /// start and the finish of a restore show up as separate entries.
    /// </summary>
    public async Task LogStartRevertForEncryptedFile(
        RevertEncryptedFileStartDto revertEncryptedFileStartDto,
        CancellationToken cancellationToken = default)
    {
        // Checked before logging, so a cancelled start leaves no RevertStart entry.
        cancellationToken.ThrowIfCancellationRequested();

        await _deepCdrLogService.LogRevertEncryptedFile(revertEncryptedFileStartDto.FilePathToRevert,
                CurrentUser,
                revertEncryptedFileStartDto.Result == RevertEncryptedFileStartDto.ResultType.Success,
                DeepCdrLog.DeepCdrLogAction.RevertStart,
                cancellationToken)
            .ConfigureAwait(false);
    }
}
