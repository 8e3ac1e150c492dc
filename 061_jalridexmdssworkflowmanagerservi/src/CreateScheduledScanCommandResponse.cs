/*
 * Result of creating a scheduled scan; it adds nothing to HandlerResponse's result, key and
 * message.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
internal sealed class CreateScheduledScanCommandResponse : mdcs.common.HandlerResponse
{
}
