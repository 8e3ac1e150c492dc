/*
 * Routes an unenrollment request to the CM8 or the CM10 pipeline based on the stored OCM entry. It
 * loads the entry once and forwards it, so the chosen pipeline need not read it again. An entry
 * with CmVersion "8" goes to CM8, and an entry with a non-blank AgentToken and ServerApi goes to
 * CM10. Anything else, including no entry, returns an Exception response.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdss.ocm;

public sealed class UnEnrollmentPipeline : IUnEnrollmentPipeline
{
    private readonly ICm10UnEnrollmentPipeline _cm10Pipeline;
    private readonly ICm8UnEnrollmentPipeline _cm8Pipeline;
    private readonly IOcmInformationRepository _ocmInformationRepository;

    public UnEnrollmentPipeline(
        ICm10UnEnrollmentPipeline cm10Pipeline,
        ICm8UnEnrollmentPipeline cm8Pipeline,
        IOcmInformationRepository ocmInformationRepository)
    {
        _cm10Pipeline = cm10Pipeline;
        _cm8Pipeline = cm8Pipeline;
        _ocmInformationRepository = ocmInformationRepository;
    }

    public async Task<UnEnrollmentPipelineCommandResponse> Handle(UnEnrollmentPipelineCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var ocm = request.PrefetchedOcmInformation
            ?? await _ocmInformationRepository.GetFirst(cancellationToken);

        // CM8 is tested first, so a version-8 entry goes there even if it also has an AgentToken.
        // The test is an exact string match, so "8.0" would not match.
        if (ocm?.CmVersion == "8")
        {
            return await _cm8Pipeline.Handle(new UnEnrollmentPipelineCommandRequest
            {
                PrefetchedOcmInformation = ocm
            }, cancellationToken);
        }

        // Blank or whitespace-only AgentToken or ServerApi fails this test.
        if (ocm is not null && !string.IsNullOrWhiteSpace(ocm.AgentToken) && !string.IsNullOrWhiteSpace(ocm.ServerApi))
        {
            return await _cm10Pipeline.Handle(new UnEnrollmentPipelineCommandRequest
            {
                PrefetchedOcmInformation = ocm
            }, cancellationToken);
        }

        // Logs a null CmVersion when no entry exists.
        Log.Warning("UnEnrollmentPipeline: Cannot determine OCM mode (CmVersion={CmVersion}, no CM10 credentials) — returning error", ocm?.CmVersion);
        return new UnEnrollmentPipelineCommandResponse
        {
            Result = HandlerResponse.ResultType.Exception,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred"
        };
    }
}
