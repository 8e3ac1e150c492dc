/*
 * Serializable event-bus message that names an object by its required id. It also carries an
 * optional post-processing status, workflow id and source storage id, and is excluded from
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.events;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class FilePostProcessedEvent : EventBusInternalMessage
{
    public PostProcessedObjectStatus? PostProcessedFileStatus { get; set; }
    public required string ObjectId { get; set; }
    public string? WorkflowId { get; set; }
    public string? SourceStorageId { get; set; }
}
