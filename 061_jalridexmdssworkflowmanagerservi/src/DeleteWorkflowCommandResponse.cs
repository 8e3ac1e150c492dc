/*
 * Result type for the delete handler. It adds nothing to HandlerResponse's result, key, message
 * and message parameters.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeleteWorkflowCommandResponse : HandlerResponse
{
}
