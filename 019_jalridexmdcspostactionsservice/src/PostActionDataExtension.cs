/*
 * Shortcuts into the sanitized-file remediation settings held on a PostActionData's storage
 * config. Every getter walks the same chain from Storage down to SanitizedFileRemediationConfig,
 * and only the last link, MoveRemediationStorageConfig, is null-checked. The earlier links must
 * therefore be present. When no move storage is configured, the storage id, user id, location id
 * and keep-structure getters return null.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.post.actions.service;

internal static class PostActionDataExtension
{
    internal static string? GetMoveSanitizedFileRemediationStorageId(this PostActionData postActionData)
    {
        return postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig?.StorageId;
    }

    /// <summary>
    /// Reads the flag with no null guard, so a missing config anywhere along the chain throws
    /// rather than reporting false.
    /// </summary>
    internal static bool IsSanitizedFileRemediationEnabled(this PostActionData postActionData)
    {
        return postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
            .SanitizedFileRemediationConfig.IsEnabled;
    }

    internal static string? GetMoveSanitizedFileRemediationUserId(this PostActionData postActionData)
    {
        return postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
            .SanitizedFileRemediationConfig.MoveRemediationStorageConfig?.UserId;
    }

    internal static string? GetMoveSanitizedFileRemediationLocationId(this PostActionData postActionData)
    {
        return postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
            .SanitizedFileRemediationConfig.MoveRemediationStorageConfig?.LocationId;
    }

    /// <summary>
    /// Returns a nullable bool, so callers must tell "not configured" (null) apart from an explicit
    /// false.
    /// </summary>
    internal static bool? GetMoveSanitizedFileRemediationKeepFolderStructure(this PostActionData postActionData)
    {
        return postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
            .SanitizedFileRemediationConfig.MoveRemediationStorageConfig?.KeepFolderStructure;
    }
}
