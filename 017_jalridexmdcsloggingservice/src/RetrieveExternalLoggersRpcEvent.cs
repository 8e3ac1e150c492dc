/*
 * Request for the configured external loggers, with no fields beyond those of its base message.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class RetrieveExternalLoggersRpcEvent : EventBusInternalMessage
{
}
