/*
 * Unenrolls from CM10 and resets the local OCM row. It uses the row supplied with the request when
 * there is one, and otherwise reads it from the repository. The server unenroll is attempted only
 * for an enrolled row that has a token and a server address. A failed server call never stops the
 * local reset, and the reset's response is returned.
 */
using jalridex.mdss.database.common;

namespace jalridex.mdss.ocm;

public sealed class Cm10UnEnrollmentPipeline : ICm10UnEnrollmentPipeline
{
    private ICm10ApiClient cm10ApiClient;
    private IOcmInformationRepository ocmInformationRepository;

    public Cm10UnEnrollmentPipeline(
        ICm10ApiClient cm10ApiClient,
        IOcmInformationRepository ocmInformationRepository)
    {
        this.cm10ApiClient = cm10ApiClient;
        this.ocmInformationRepository = ocmInformationRepository;
    }

    public async Task<UnEnrollmentPipelineCommandResponse> Handle(
        UnEnrollmentPipelineCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var ocmInformation = request.PrefetchedOcmInformation ?? await this.ocmInformationRepository.GetFirst(cancellationToken);

        // With no row at all, nothing is reset and ERROR is returned.
        if (ocmInformation is null)
        {
            Serilog.Log.Error("Cannot find OCM DB entry for CM10 unenrollment");
            return new UnEnrollmentPipelineCommandResponse()
            {
                Result = jalridex.mdcs.common.HandlerResponse.ResultType.ERROR,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }

        // A row that is not ENROLLED, or lacks either value, skips the server call and goes
        // straight to the reset.
        if (ocmInformation.EnrollStatus == EnrollStatus.ENROLLED
            && ocmInformation.AgentToken is not null
            && ocmInformation.ServerApi is not null)
        {
            try
            {
                await this.cm10ApiClient.UnenrollAsync(ocmInformation.ServerApi, ocmInformation.AgentToken, cancellationToken);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "CM10 unenroll call failed — continuing with local state reset");
            }
        }

        return await OcmPipelineHelpers.ResetAndPersistAsync(ocmInformation, this.ocmInformationRepository, cancellationToken);
    }
}
