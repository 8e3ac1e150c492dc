/*
 * Groups remediation action types into coarser post-action categories. All four Deep CDR variants
 * become DeepCDR, and MetadefenderCore becomes Store.
 */
using jalridex.mdcs.models;

namespace jalridex.mdss.remediations.service;

internal static class RemediationActionToPostActionTypeConverter
{
    /// <summary>
    /// DecryptFile and RollbackFile both yield Decrypt, so a post-action type cannot be turned back
    /// into a single remediation action. Invalid yields Unknown, and unlisted values throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static PostActionType Convert(RemediationActionType remediationActionType)
    {
        return remediationActionType switch {
            RemediationActionType.Invalid             => PostActionType.Unknown,
            RemediationActionType.DeepCdrSaveOriginalObject   => PostActionType.DeepCDR,
            RemediationActionType.DeepCdrMoveOriginalObjectTo => PostActionType.DeepCDR,
            RemediationActionType.DeepCdrDeleteOriginalObject   => PostActionType.DeepCDR,
            RemediationActionType.DeepCdrDoNothing      => PostActionType.DeepCDR,
            RemediationActionType.MetadefenderCore               => PostActionType.Store,
            RemediationActionType.DecryptFile             => PostActionType.Decrypt,
            RemediationActionType.EncryptFile             => PostActionType.Encrypt,
            RemediationActionType.RollbackFile            => PostActionType.Decrypt,
            _                                             => throw new ArgumentOutOfRangeException(nameof(remediationActionType))
        };
    }
}
