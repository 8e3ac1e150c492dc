using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// RPC "request_object_discovery_{protocol}" that some workers can subscribe to; nothing sends it.
/// </summary>
[Serializable]
public sealed class RequestObjectDiscoveryRpcEvent : EventBusInternalMessage;
