/*
 * Move and copy settings that carry the full destination storage and account objects, plus an
 * optional user id and a folder-structure flag.
 */
using System;

namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public sealed class MoveCopyRemediationConfigDto
    {
        public required NewStorage DestinationStorageInformation { get; init; }
        public required AccountDto DestinationAccountInformation { get; init; }
        public string? UserId { get; set; }
        public bool KeepFolderStructure { get; set; }
    }
}
