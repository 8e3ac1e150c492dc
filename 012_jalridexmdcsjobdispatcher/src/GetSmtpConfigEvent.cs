/*
 * Request event with no members for the SMTP configuration, paired with a reply that holds an
 * init-only SmtpConfigCompleteDto.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class GetSmtpConfigEvent : EventBusInternalMessage;

[Serializable]
internal sealed class GetSmtpConfigRpcResponse : RpcResponse
{
    public SmtpConfigCompleteDto SmtpConfig { get; init; }
}
