using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Published by an external service (e.g. reindexer) to acknowledge (or reject)
/// one or more re-encryption tasks.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public class DataReEncryptionAcknowledgedEvent : EventBusInternalMessage
{
    /// <summary>DataReEncryptionTask.Id this ACK corresponds to</summary>
    public required string Id { get; set; }

    /// <summary>Identifies the workflow/command that was expected</summary>
    public required string SagaId { get; set; }

    /// <summary>Name of the service sending the ACK, e.g. "Indexer-Reader"</summary>
    public required string ServiceName { get; set; }

    /// <summary>True  if the touch operation completed successfully</summary>
    public required bool IsSuccess { get; set; }

    /// <summary>The key that the touch used as the new write key</summary>
    public required string NewKey { get; set; }

    /// <summary>Populated only when IsSuccess is false</summary>
    public string? ErrorMessage { get; set; }
}
