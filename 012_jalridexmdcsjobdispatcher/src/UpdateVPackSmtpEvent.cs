/*
 * Log-message event carrying required VPackSmtpParameters, paired with an RpcResponse subtype that
 * has no members.
 */
using jalridex.mdss.ocm;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class UpdateVPackSmtpEvent : EventBusInternalLogMessage
{
    public required VPackSmtpParameters SmtpParameters { get; set; }
}

public sealed class UpdateVPackSmtpRpcResponse : RpcResponse;
