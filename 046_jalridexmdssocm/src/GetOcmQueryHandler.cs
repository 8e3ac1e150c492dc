/*
 * Answers the OCM query by returning the first stored OCM entry. On Cloud deployments it returns
 * an Invalid response and does not read OCM data. Any exception, cancellation included, is logged
 * and turned into an Exception response instead of propagating.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdss.ocm;

public class GetOcmQueryHandler : IRequestHandler<GetOcmQueryRequest, GetOcmQueryResponse>
{
    private readonly IOcmInformationRepository _ocmInformationRepository;
    private readonly ISettingsRepository _settingsRepository;

    public GetOcmQueryHandler(
        IOcmInformationRepository ocmInformationRepository,
        ISettingsRepository settingsRepository)
    {
        _ocmInformationRepository = ocmInformationRepository;
        _settingsRepository = settingsRepository;
    }

    public async Task<GetOcmQueryResponse> Handle(GetOcmQueryRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // This check sits inside the try, so a cancelled token produces the Exception response
            // below rather than an OperationCanceledException for the caller.
            cancellationToken.ThrowIfCancellationRequested();

            var deploymentType = await _settingsRepository.GetDeploymentType(cancellationToken);
            // When the deployment-type setting is absent, null is passed to the comparison.
            if (DeploymentTypeExtensions.EqualsString(DeploymentType.Cloud, deploymentType?.Value))
            {
                return new GetOcmQueryResponse
                {
                    Result = HandlerResponse.ResultType.Invalid,
                    ResponseKey = "REST_API_MSG_OCM_NOT_ENABLED_ON_CLOUD_DEPLOYMENT",
                    ResponseMessage = "OCM is not enabled on Cloud Deployments"
                };
            }

            // The entry may be null when nothing is stored; that still yields a Valid response
            // with OcmInformation null.
            var ocmInfo = await _ocmInformationRepository.GetFirst(cancellationToken);
            return new GetOcmQueryResponse
            {
                Result = HandlerResponse.ResultType.Valid,
                OcmInformation = ocmInfo
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "An error has occurred");
        }
        // Reached only through the catch; the message carries the same key text as ResponseKey.
        return new GetOcmQueryResponse
        {
            Result = HandlerResponse.ResultType.Exception,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "REST_API_MSG_AN_ERROR_OCCURRED"
        };
    }
}
