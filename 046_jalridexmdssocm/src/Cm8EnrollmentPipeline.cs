/*
 * Enrolls this instance with a CM8 server and stores the result in the OCM row. After the shared
 * license prerequisite check, the registration code and deployment id are exchanged for an API
 * key. The row is then read, filled with CM8 values and saved. If the row is missing after the
 * exchange, the server credentials are detached before ERROR is returned. Unlike the CM10 flow, no
 * version, heartbeat or config calls are made, and exceptions from ConvertRegCodeAsync are not
 * caught.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.ocm;

public sealed class Cm8EnrollmentPipeline : ICm8EnrollmentPipeline
{
    private ICm8ApiClient cm8ApiClient;
    private IMediator mediator;
    private IOcmInformationRepository ocmInformationRepository;

    public Cm8EnrollmentPipeline(
        ICm8ApiClient cm8ApiClient,
        IMediator mediator,
        IOcmInformationRepository ocmInformationRepository)
    {
        this.cm8ApiClient = cm8ApiClient;
        this.mediator = mediator;
        this.ocmInformationRepository = ocmInformationRepository;
    }

    public async Task<EnrollmentPipelineCommandResponse> Handle(
        EnrollmentPipelineCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var (getLicenseResponse, licenseError) = await OcmPipelineHelpers.ValidateEnrollmentPrerequisitesAsync(this.mediator, cancellationToken);
        if (licenseError is not null)
            return licenseError;

        // A missing DeploymentId fails with the FAILED_TO_ENROLL key, whereas the CM10 pipeline
        // uses the generic error key for the same case.
        if (getLicenseResponse.DeploymentId is null)
        {
            Serilog.Log.Error("CM8 enrollment: missing DeploymentId in license response — cannot proceed");
            return CreateResponse(HandlerResponse.ResultType.UNAUTHORIZED, "REST_API_MSG_FAILED_TO_ENROLL", "Enrollment to OCM failed");
        }

        // A null response is the only failure handled here; a thrown exception leaves Handle
        // directly.
        var enrollResponse = await this.cm8ApiClient.ConvertRegCodeAsync(request.ServerApi, request.RegCode, getLicenseResponse.DeploymentId, cancellationToken);
        if (enrollResponse is null)
        {
            Serilog.Log.Error("CM8 enrollment: ConvertRegCodeAsync returned null — cannot proceed");
            return CreateResponse(HandlerResponse.ResultType.UNAUTHORIZED, "REST_API_MSG_FAILED_TO_ENROLL", "Enrollment to OCM failed");
        }

        var apiKey = enrollResponse.ApiKey;
        // The row is read only after the server exchange, so a missing row has to undo that
        // exchange with DetachAsync, using the newly issued key.
        var existingOcmInfo = await this.ocmInformationRepository.GetFirst(cancellationToken);
        if (existingOcmInfo is null)
        {
            Serilog.Log.Error("Cannot find OCM DB entry to update after CM8 enrollment — attempting detach to avoid orphaned server-side credentials");
            try { await this.cm8ApiClient.DetachAsync(request.ServerApi, apiKey, getLicenseResponse.DeploymentId, cancellationToken); }
            catch (Exception ex) { Serilog.Log.Warning(ex, "Cm8EnrollmentPipeline: Rollback detach call failed — server-side credentials may persist"); }
            return CreateResponse(HandlerResponse.ResultType.ERROR, "REST_API_MSG_AN_ERROR_OCCURRED", "An error occurred");
        }

        var nowEpoch = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        existingOcmInfo.ServerApi = request.ServerApi;
        existingOcmInfo.RegistrationCode = request.RegCode;
        existingOcmInfo.DeploymentId = getLicenseResponse.DeploymentId;
        existingOcmInfo.ApiKey = apiKey;
        // CmVersion is set to the literal "8", not to a value reported by the server.
        existingOcmInfo.CmVersion = "8";
        existingOcmInfo.EnrollStatus = EnrollStatus.ENROLLED;
        existingOcmInfo.ConnectionStatus = ConnectionStatus.OCM_CONNECTED;
        // Both sync fields share one Unix-seconds timestamp.
        existingOcmInfo.LastServerConnection = nowEpoch;
        existingOcmInfo.LastConfigurationSync = nowEpoch;
        // CM10 fields not applicable to CM8 — null them explicitly to prevent stale data
        existingOcmInfo.AgentToken = null;
        existingOcmInfo.InstanceId = null;
        existingOcmInfo.ConfHash = null;
        existingOcmInfo.VpackHash = null;
        existingOcmInfo.TokenRefreshedAt = null;
        existingOcmInfo.HeartbeatIntervalSeconds = null;
        existingOcmInfo.FetchConfigIntervalSeconds = null;
        // GroupId is cleared as well, whereas CM10 enrollment keeps the old value when the server
        // assigns none.
        existingOcmInfo.GroupId = null;

        // A false return from Update yields ERROR with no detach, so the server-side key stays
        // issued.
        if (!await this.ocmInformationRepository.Update(existingOcmInfo, cancellationToken))
        {
            Serilog.Log.Error("Failed to update OCM DB entry after CM8 enrollment");
            return CreateResponse(HandlerResponse.ResultType.ERROR, "REST_API_MSG_AN_ERROR_OCCURRED", "An error occurred");
        }

        return CreateResponse(HandlerResponse.ResultType.SUCCESS, "REST_API_MSG_SUCCESS", "Successful request");
    }

    private static EnrollmentPipelineCommandResponse CreateResponse(
        HandlerResponse.ResultType result,
        string responseKey,
        string responseMessage) => new()
    {
        Result = result,
        ResponseKey = responseKey,
        ResponseMessage = responseMessage
    };
}
