/*
 * Describes where remediated files are moved: a storage, a user, a location, and whether the
 * folder structure is kept. HasDefaultValues tells whether any target has been chosen.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.models
{
    public sealed class MoveRemediationStorageConfig
    {
        public string StorageId { get; set; }
        public string UserId { get; set; }
        public string LocationId { get; set; }
        public bool KeepFolderStructure { get; set; }
    }

    public static class MoveRemediationStorageConfigExtensions
    {
        public static bool HasDefaultValues(this MoveRemediationStorageConfig moveRemediationStorageConfig)
        {
            // True only when all three ids are null, empty or whitespace. KeepFolderStructure is
            // ignored, and a target with just one id set counts as configured.
            return moveRemediationStorageConfig.StorageId.IsNullOrWhiteSpace() &&
                   moveRemediationStorageConfig.UserId.IsNullOrWhiteSpace() &&
                   moveRemediationStorageConfig.LocationId.IsNullOrWhiteSpace();
        }
    }
}
