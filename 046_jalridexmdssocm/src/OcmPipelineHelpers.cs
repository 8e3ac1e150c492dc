/*
 * Offers two shared steps for OCM enrollment pipelines. The first checks the license through the
 * mediator and yields either the license or an error response to return as is. The second resets
 * stored OCM information to its unenrolled form, saves it, and turns the outcome into a success or
 * a generic exception response.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;
using jalridex.mdss.database.common;

namespace jalridex.mdss.ocm;

internal static class OcmPipelineHelpers
{
    /// <summary>
    /// Validates license + deployment prerequisites for enrollment operations.
    /// Returns (null, errorResponse) when a non-success result needs to be surfaced to callers.
    /// </summary>
    internal static async Task<(GetLicenseQueryResponse? License, EnrollmentPipelineCommandResponse? ErrorResponse)>
        ValidateEnrollmentPrerequisitesAsync(IMediator mediator, CancellationToken ct)
    {
        var licenseResponse = await mediator.Send(new GetLicenseQueryRequest(), ct);
        // A successful license with no deployment id is also rejected. In that case the error
        // response carries the Success result, so only a null License shows the failure.
        if (licenseResponse.Result!=HandlerResponse.ResultType.Success || licenseResponse.DeploymentId is null)
        {
            return (null, new EnrollmentPipelineCommandResponse
            {
                Result = licenseResponse.Result,
                ResponseKey = licenseResponse.ResponseKey,
                ResponseMessage = licenseResponse.ResponseMessage
            });
        }
        return (licenseResponse, null);
    }

    /// <summary>
    /// Resets OCM info to unenrolled state and persists it.
    /// </summary>
    internal static async Task<UnEnrollmentPipelineCommandResponse> ResetAndPersistAsync(
        OcmInformation ocmInformation,
        IOcmInformationRepository ocmInformationRepository,
        CancellationToken ct
    )
    {
        var resettedOcmInformation = ocmInformation.GetUnenrolledOcmInformation();
        // A false return from Update is logged and mapped to an Exception result with a generic
        // message key. Any exception thrown by Update is not caught here.
        var isUpdated = await ocmInformationRepository.Update(resettedOcmInformation, ct);
        if (!isUpdated)
        {
            Serilog.Log.Error("Failed to update OCM DB entry to unenrolled state");
            return new UnEnrollmentPipelineCommandResponse
            {
                Result = HandlerResponse.ResultType.Exception,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
        return new UnEnrollmentPipelineCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}
