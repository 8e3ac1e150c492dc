/*
 * Response for an add-remediation command, adding no members to HandlerResponse.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AddRemediationCommandResponse : HandlerResponse;
