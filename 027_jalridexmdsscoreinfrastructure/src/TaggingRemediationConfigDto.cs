/*
 * Holds a tagging remediation's file tags; callers must set the list because it is required.
 */
namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public sealed class TaggingRemediationConfigDto
    {
        public required IEnumerable<FileTag> FileTags { get; init; } = Array.Empty<FileTag>();
    }
}
