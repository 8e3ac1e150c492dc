/*
 * An account together with its count of blocked files.
 */
namespace jalridex.mdcs.models
{
    public sealed class HighRiskAccount
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public long BlockedFilesCount { get; set; }
    }
}
