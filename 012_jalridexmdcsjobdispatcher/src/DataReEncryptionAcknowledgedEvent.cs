/*
 * Event-bus message reporting one service's re-encryption outcome for a saga: its id, service
 * name, success flag and new key, plus an error message that may be null.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class DataReEncryptionAcknowledgedEvent : EventBusInternalMessage
{
    public required string Id { get; set; }
    public required string SagaId { get; set; }
    public required string ServiceName { get; set; }
    public required bool IsSuccess { get; set; }
    public required string NewKey { get; set; }
    public string? ErrorMessage { get; set; }
}
