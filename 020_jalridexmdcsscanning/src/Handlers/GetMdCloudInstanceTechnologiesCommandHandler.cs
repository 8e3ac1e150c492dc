/*
 * Answers a technologies query with a fixed success response that lists the Dlp, DeepCdr, SandBox
 * and Metascan technologies as NotSupported, whatever the request holds.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning.Handlers;

public sealed class GetMdCloudInstanceTechnologiesCommandHandler : IRequestHandler<GetMdCloudInstanceTechnologiesCommandRequest,GetMdCloudInstanceTechnologiesCommandResponse>
{
    /// <summary>
    /// Works synchronously and wraps the result in a completed task; a cancelled token throws
    /// OperationCanceledException before any response is built.
    /// </summary>
    public Task<GetMdCloudInstanceTechnologiesCommandResponse> Handle(GetMdCloudInstanceTechnologiesCommandRequest request
        , CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var technologiesStatusResponse = new GetMdCloudInstanceTechnologiesCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS",
            Technologies = new WorkflowSupportedTechnologiesDto
            {
                Dlp = new SupportedTechnologyDto { Status = TechnologyStatusDto.NotSupported },
                DeepCdr = new SupportedTechnologyDto { Status = TechnologyStatusDto.NotSupported },
                SandBox = new SupportedTechnologyDto { Status = TechnologyStatusDto.NotSupported },
                Metascan = new SupportedTechnologyDto { Status = TechnologyStatusDto.NotSupported }
            }
        };
        
        return Task.FromResult(technologiesStatusResponse);
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class GetMdCloudInstanceTechnologiesCommandRequest : IRequest<GetMdCloudInstanceTechnologiesCommandResponse>
{

}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class GetMdCloudInstanceTechnologiesCommandResponse : HandlerResponse
{
    /// <summary>
    /// Nullable for serialization, but the handler always sets it.
    /// </summary>
    public WorkflowSupportedTechnologiesDto? Technologies { get; init; }
}
