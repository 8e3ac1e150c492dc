/*
 * RPC reply to a partition check, where IsValid stays false unless it is set.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class ValidateStoragePartitionRpcResponse : RpcResponse
{
    public bool IsValid { get; set; }
}
