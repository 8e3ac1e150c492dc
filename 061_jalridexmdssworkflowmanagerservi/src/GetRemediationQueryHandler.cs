/*
 * Answers remediation lookups sent through MediatR by reading the remediations repository, either
 * for a list of ids or for one workflow id. Both paths convert what they find to DTOs and return
 * them in a GetRemediationsQueryResponse. A missing remediation or a blank workflow id comes back
 * as a Failed response with a message key rather than an exception; only an unknown query type
 * throws.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    sealed class GetRemediationQueryHandler(IRemediationsRepository remediationsRepository) : IRequestHandler<GetRemediationsQueryRequest, GetRemediationsQueryResponse>
    {
        #region Methods

        public async Task<GetRemediationsQueryResponse> Handle(GetRemediationsQueryRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            switch (request.QueryType)
            {
                case GetRemediationQueryType.ById:
                    var remediationsDto = new List<RemediationDto>();
                    // A null Ids list counts as empty and gives an Ok response with an empty list.
                    // The ids are fetched one at a time, in order.
                    foreach (var id in request.Ids ?? [])
                    {
                        var remediation = await remediationsRepository.GetById(id, cancellationToken);
                        // One missing id fails the whole query and drops the DTOs already
                        // gathered, so ids [a, b] with b unknown return Failed with no results.
                        if (remediation == null)
                        {
                            return new GetRemediationsQueryResponse()
                            {
                                Result = GetRemediationsQueryResponse.ResultType.Failed,
                                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_REMEDIATION_NOT_FOUND",
                                ResponseMessage = "We were unable to retrieve the Remediation. It could not be found.",
                            };
                        }

                        remediationsDto.Add(remediation.ConvertToDto());
                    }

                    return new GetRemediationsQueryResponse()
                    {
                        Result = GetRemediationsQueryResponse.ResultType.Ok,
                        RemediationDtos = remediationsDto,
                    };

                case GetRemediationQueryType.ByWorkflowId:
                    // Null, empty and whitespace-only workflow ids are rejected before the
                    // repository is queried.
                    if (!string.IsNullOrWhiteSpace(request.WorkflowId))
                    {
                        var remediations = await remediationsRepository.GetByWorkflowId(request.WorkflowId, cancellationToken);
                        // RemediationDtos is a deferred Select, so each conversion runs when the
                        // response is enumerated, not here.
                        return new GetRemediationsQueryResponse()
                        {
                            Result = GetRemediationsQueryResponse.ResultType.Ok,
                            RemediationDtos = remediations.Select(r => r.ConvertToDto()),
                        };
                    }

                    return new GetRemediationsQueryResponse()
                    {
                        Result = GetRemediationsQueryResponse.ResultType.Failed,
                        ResponseKey = "REST_API_MSG_WORKFLOW_ID_IS_REQUIRED",
                        ResponseMessage = "Workflow id is required",
                    };

                // Any other QueryType, such as an undefined enum number, throws instead of
                // returning a Failed response.
                default:
                    throw new ArgumentOutOfRangeException(nameof(request), request.QueryType, "Invalid query type for GetRemediationsQueryRequest");
            }
        }

        #endregion
    }
}
