/*
 * Query for GetRemediationQueryHandler: QueryType picks the lookup, and the handler reads Ids only
 * for ById and WorkflowId only for ByWorkflowId.
 */
using MediatR;

namespace jalridex.mdss.workflowmanager.service
{
    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    sealed class GetRemediationsQueryRequest : IRequest<GetRemediationsQueryResponse>
    {
        #region Properties

        public GetRemediationQueryType QueryType { get; set; }

        public string? WorkflowId { get; set; }

        public IEnumerable<string>? Ids { get; set; }

        #endregion
    }
}
