/*
 * Reply listing external logger configurations, using the same config message type that the modify
 * request and response carry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class RetrieveExternalLoggersRpcResponse : RpcResponse
{
    /// <summary>
    /// Entries has no initializer, so it stays null until assigned.
    /// </summary>
    public IEnumerable<ExternalLoggerConfigRpcMessage> Entries { get; set; }
}
