/*
 * Empty RPC reply to a scan update; everything it carries comes from RpcResponse.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

public sealed class UpdateScanRpcResponse : RpcResponse;
