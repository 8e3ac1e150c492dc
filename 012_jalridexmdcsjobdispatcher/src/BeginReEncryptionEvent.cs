/*
 * Event-bus message carrying a saga id together with the old and new keys for a re-encryption run.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class BeginReEncryptionEvent : EventBusInternalMessage
{
    public required string SagaId { get; set; }
    public required string OldKey { get; set; }
    public required string NewKey { get; set; }
}
