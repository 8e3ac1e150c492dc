using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.smb.service;

/// <summary>
/// The SMB remediation worker's bus endpoints: queues and routing keys named after <see cref="ProtocolType.Smb"/>.
/// </summary>
internal sealed class EventBusService(IEventBusFactory eventBusFactory)
    : RemediationsSdkEventBusService(eventBusFactory, ProtocolType.Smb, StopSmbRemediationsQueueName)
{
    internal const string RabbitSmbRemediationsPrefetchCount = "RABBITMQ_SMB_REMEDIATIONS_PREFETCH_COUNT";
    private const string StopSmbRemediationsQueueName = "stop_smb_remediations";
}
