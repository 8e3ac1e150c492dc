/*
 * Result of the workflow-destination check. It adds nothing to HandlerResponse, so callers read
 * its result, key, message and parameters.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    public sealed class ValidateStorageAsWorkflowsDestinationResponse : HandlerResponse
    {
    }
}
