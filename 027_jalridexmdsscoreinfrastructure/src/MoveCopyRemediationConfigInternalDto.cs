/*
 * Id-based counterpart of MoveCopyRemediationConfigDto: the destination storage and account are
 * referenced by optional string ids.
 */
using System;

namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public sealed class MoveCopyRemediationConfigInternalDto
    {
        public string? DestinationStorageId { get; init; }
        public string? DestinationAccountId { get; init; }
        public string? UserId { get; set; }
        public bool KeepFolderStructure { get; set; }
    }
}
