/*
 * Response to the import command; it declares nothing beyond what HandlerResponse provides.
 */
namespace jalridex.mdss.workflowmanager.service
{
    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    sealed class ImportRemediationCommandResponse : jalridex.mdcs.common.HandlerResponse
    {
    }
}
