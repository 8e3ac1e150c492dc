/*
 * Event bus messages for cancelling files within scans and for reporting that an object finished
 * post-processing, with optional status, workflow and source storage.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service
{
    public sealed class CancelFileEvent : EventBusInternalMessage
    {
        /// <summary>
        /// The null! initializer leaves these values null until a sender or deserializer sets them.
        /// </summary>
        public IEnumerable<FileCancelInformation> FilesCancelInformation { get; set; } = null!;
    }

    public sealed class FileCancelInformation
    {
        public string FileId { get; set; } = null!;
        public string ScanId { get; set; } = null!;
    }

    [System.Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
    public sealed class FilePostProcessedEvent : EventBusInternalMessage
    {
        public required string ObjectId { get; set; }
        public jalridex.mdss.core.infrastructure.PostProcessedObjectStatus? PostProcessedFileStatus { get; set; }
        public string? WorkflowId { get; set; }
        public string? SourceStorageId { get; set; }
    }
}
