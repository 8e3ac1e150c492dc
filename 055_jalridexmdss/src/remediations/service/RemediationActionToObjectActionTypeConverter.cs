/*
 * Translates a remediation action type into the object action type that describes what happened to
 * the object. Invalid is mapped to Unknown instead of throwing, so it passes through as a valid
 * result.
 */
using jalridex.mdcs.models;

namespace jalridex.mdss.remediations.service;

internal static class RemediationActionToObjectActionTypeConverter
{
    /// <summary>
    /// For example, DeepCdrMoveOriginalObjectTo yields MovedObject and MetadefenderCore yields
    /// SanitizedObject. Values not listed throw ArgumentOutOfRangeException.
    /// </summary>
    public static ObjectActionType Convert(RemediationActionType remediationActionType)
    {
        return remediationActionType switch {
            RemediationActionType.Invalid                  => ObjectActionType.Unknown,
            RemediationActionType.DeepCdrSaveOriginalObject    => ObjectActionType.ExtractedOriginalObject,
            RemediationActionType.DeepCdrMoveOriginalObjectTo => ObjectActionType.MovedObject,
            RemediationActionType.DeepCdrDeleteOriginalObject    => ObjectActionType.DeletedFile,
            RemediationActionType.DeepCdrDoNothing       => ObjectActionType.NoAction,
            RemediationActionType.MetadefenderCore                => ObjectActionType.SanitizedObject,
            RemediationActionType.DecryptFile              => ObjectActionType.DecryptedObject,
            RemediationActionType.EncryptFile              => ObjectActionType.EncryptedObject,
            RemediationActionType.RollbackFile             => ObjectActionType.RollbackedObject,
            _                                              => throw new ArgumentOutOfRangeException(nameof(remediationActionType))
        };
    }
}
