/*
 * The scheduled scan update response adds no members, so the handler fills only HandlerResponse's
 * result, key and message fields.
 */
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
    internal sealed class UpdateScheduledScanCommandResponse : HandlerResponse
    {
    }
}
