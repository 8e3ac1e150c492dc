/*
 * RpcResponse subtype for scheduled-scan updates, declaring no members of its own.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

public sealed class UpdateScheduledScanRpcResponse : RpcResponse;
