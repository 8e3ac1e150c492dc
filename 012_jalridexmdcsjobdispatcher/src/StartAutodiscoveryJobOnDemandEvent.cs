/*
 * Event-bus message carrying one required account id, set only during initialization.
 */
using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class StartAutodiscoveryJobOnDemandEvent : EventBusInternalMessage
{
    public required string AccountId { get; init; }
}
