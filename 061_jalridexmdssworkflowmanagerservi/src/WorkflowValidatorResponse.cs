/*
 * Subtype of HandlerResponse returned for the workflow validation request.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class WorkflowValidatorResponse : HandlerResponse
{
}
