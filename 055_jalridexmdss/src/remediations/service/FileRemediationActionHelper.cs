using System.Linq;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Helper class for handling file remediation actions.
/// </summary>
internal static class FileRemediationActionHelper
{
    /// <summary>
    /// Array of ObjectActionTypes that are considered sanitization actions.
    /// </summary>
    private static readonly ObjectActionType[] SanitizationActionTypes =
    [
        ObjectActionType.AllowedSanitizedMoved,
        ObjectActionType.AllowedSanitizedKept,
        ObjectActionType.BlockedSanitizedMoved,
        ObjectActionType.BlockedSanitizedKept
    ];

    /// <summary>
    /// Updates file remediation information based on the object's remediation action.
    /// </summary>
    /// <param name="file">The file to update.</param>
    /// <param name="objectRemediationAction">The remediation action containing updated information.</param>
    /// <returns>The updated file with new remediation information.</returns>
    public static FileDto GetFileWithUpdatedRemediationInformation(FileDto file, ObjectRemediationAction objectRemediationAction)
    {
        // A sanitization type in any state other than Applied counts as failed sanitization,
        // not only Failed. Types missing from SanitizationActionTypes can set only
        // HasAppliedRemediation.
        var isApplyingAction = objectRemediationAction.ObjectActionState == jalridex.mdss.core.infrastructure.ObjectActionState.Applied;
        var isApplyingSanitizationAction = objectRemediationAction.ObjectActionState == jalridex.mdss.core.infrastructure.ObjectActionState.Applied && SanitizationActionTypes.Contains(objectRemediationAction.ObjectActionType);
        var hasFailedSanitization = objectRemediationAction.ObjectActionState != jalridex.mdss.core.infrastructure.ObjectActionState.Applied && SanitizationActionTypes.Contains(objectRemediationAction.ObjectActionType);

        // The flags are OR-ed, so a later action can set a flag but never clear it. For example,
        // an applied AllowedSanitizedMoved followed by a failed BlockedSanitizedKept leaves both
        // HasAppliedSanitization and HasFailedSanitization true.
        file.HasAppliedRemediation = file.HasAppliedRemediation || isApplyingAction;
        file.HasAppliedSanitization = file.HasAppliedSanitization || isApplyingSanitizationAction;
        file.HasFailedSanitization = file.HasFailedSanitization || hasFailedSanitization;

        // The file passed in is changed in place, and the same instance is returned.
        return file;
    }

    /// <summary>
    /// Updates file remediation information based on the object remediation action DTO.
    /// </summary>
    /// <param name="file">The file to update.</param>
    /// <param name="objectRemediationAction">The remediation action DTO containing updated information.</param>
    /// <returns>The updated file with new remediation information.</returns>
    public static FileDto GetFileWithUpdatedRemediationInformation(FileDto file, ObjectRemediationActionDto objectRemediationAction)
    {
        // This is the same rule as the overload above, but against the core.infrastructure
        // ObjectActionState enum. Keep both overloads in step.
        var isApplyingAction = objectRemediationAction.ObjectActionState == jalridex.mdss.core.infrastructure.ObjectActionState.Applied;
        var isApplyingSanitizationAction = objectRemediationAction.ObjectActionState == jalridex.mdss.core.infrastructure.ObjectActionState.Applied && SanitizationActionTypes.Contains(objectRemediationAction.ObjectActionType);
        var hasFailedSanitization = objectRemediationAction.ObjectActionState != jalridex.mdss.core.infrastructure.ObjectActionState.Applied && SanitizationActionTypes.Contains(objectRemediationAction.ObjectActionType);

        file.HasAppliedRemediation = file.HasAppliedRemediation || isApplyingAction;
        file.HasAppliedSanitization = file.HasAppliedSanitization || isApplyingSanitizationAction;
        file.HasFailedSanitization = file.HasFailedSanitization || hasFailedSanitization;

        return file;
    }
}
