/*
 * Webhook payload for a scanned file: its identity, status, scan and remediation results, and
 * workflow details. Every member is required, even the nullable ones.
 */
namespace jalridex.mdss.discovery
{
    [Serializable]
    public sealed class FileScannedNotificationDetails : WebhookNotificationDetails
    {
        public required string FileId { get; set; }

        public required string FileName { get; set; }

        public required string FilePath { get; set; }

        public required string FileStatus { get; set; }

        public required string CoreScanResult { get; set; }

        public required string FileState { get; set; }

        public required IEnumerable<string> RemediationResult { get; set; }

        public required DateTime? ScanCompletedTimeStamp { get; set; }

        public required string WorkflowName { get; set; }

        /// <summary>
        /// Init-only, unlike the other members, so the rule list cannot be replaced after
        /// construction.
        /// </summary>
        public required IEnumerable<string> Rules { get; init; }

        public required string? ExceptionDetails { get; set; }

        public required IEnumerable<string> RemediationErrors { get; set; }
    }
}
