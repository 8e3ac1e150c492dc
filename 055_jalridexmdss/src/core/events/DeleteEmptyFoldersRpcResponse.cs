/*
 * An RpcResponse subtype that adds no members; only its type distinguishes it.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.events;

public sealed class DeleteEmptyFoldersRpcResponse : RpcResponse;
