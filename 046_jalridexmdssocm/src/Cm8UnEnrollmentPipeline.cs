/*
 * Unenrolls an instance managed by CM8 in three steps. It loads the OCM entry, asks the CM8 server
 * to detach when the entry is fully enrolled, and then hands the entry to
 * OcmPipelineHelpers.ResetAndPersistAsync. A failed detach only logs a warning, so the helper
 * still runs when the server cannot be reached.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdss.ocm;

public sealed class Cm8UnEnrollmentPipeline(
    ICm8ApiClient cm8ApiClient,
    IOcmInformationRepository ocmInformationRepository)
    : ICm8UnEnrollmentPipeline, IPipeline<UnEnrollmentPipelineCommandRequest, UnEnrollmentPipelineCommandResponse>
{
    private readonly ICm8ApiClient _cm8ApiClient = cm8ApiClient;
    private readonly IOcmInformationRepository _ocmInformationRepository = ocmInformationRepository;

    public async Task<UnEnrollmentPipelineCommandResponse> Handle(UnEnrollmentPipelineCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A dispatcher such as UnEnrollmentPipeline passes in the entry it already loaded; the
        // repository is read only when none is passed.
        var ocmInformation = request.PrefetchedOcmInformation
            ?? await _ocmInformationRepository.GetFirst(cancellationToken);
        // With no entry there is nothing to detach or reset, so the method returns an Exception
        // response and changes nothing.
        if (ocmInformation is null)
        {
            Log.Error("Cannot find OCM DB entry for CM8 unenrollment");
            return new UnEnrollmentPipelineCommandResponse
            {
                Result = HandlerResponse.ResultType.Exception,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }

        // Detach needs ServerApi, ApiKey and DeploymentId. If any of them is null, or the status
        // is not Enrolled, the server call is skipped but the reset below still runs.
        if (ocmInformation.EnrollStatus == EnrollStatus.Enrolled && ocmInformation.ApiKey is not null && ocmInformation.ServerApi is not null && ocmInformation.DeploymentId is not null)
        {
            try
            {
                await _cm8ApiClient.DetachAsync(ocmInformation.ServerApi, ocmInformation.ApiKey, ocmInformation.DeploymentId, cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CM8 detach call failed — continuing with local state reset");
            }
        }

        // The helper's response becomes this pipeline's response, whether or not the detach call
        // was made or succeeded.
        return await OcmPipelineHelpers.ResetAndPersistAsync(ocmInformation, _ocmInformationRepository, cancellationToken);
    }
}
