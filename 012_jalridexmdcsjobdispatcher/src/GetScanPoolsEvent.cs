/*
 * Serializable request event with no members, for listing scan pools.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;
[Serializable]
internal class GetScanPoolsEvent : EventBusInternalMessage;
