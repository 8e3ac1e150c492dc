/*
 * Carries the event Id to replace, the tenant for the new record, and the saga, service and
 * success values to log.
 */
namespace jalridex.mdss.database.common;

public class SendDataReEncryptionAcknowledgmentOptions
{
    public required string EventId { get; set; }
    public required string SagaId { get; set; }
    public required string TenantId { get; set; }
    public required bool IsSuccess { get; set; }
    public required string ServiceName { get; set; }
}
