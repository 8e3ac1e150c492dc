/*
 * Enrolls this instance with a CM10 server and records the result in the single OCM information
 * row. Handle gets license data through the mediator, then reads the existing row to choose
 * between first-time enrollment and re-enrollment, then calls enroll. The agent token that enroll
 * returns authorizes every later call: info lookup, instance-info upload, an initial heartbeat, an
 * optional general-config fetch, a vPack check and upload, and a license push. Heartbeat, vPack
 * and license failures are logged and tolerated. Failures in enroll, info and instance-info end
 * the run before anything is stored. Only the last step writes the row, filling it from the
 * collected responses.
 */
using System.Net;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;
using jalridex.mdss.database.common;

namespace jalridex.mdss.ocm;

public sealed class Cm10EnrollmentPipeline : ICm10EnrollmentPipeline
{
    private ICm10ApiClient cm10ApiClient;
    private IMediator mediator;
    private IOcmInformationRepository ocmInformationRepository;

    public Cm10EnrollmentPipeline(
        ICm10ApiClient cm10ApiClient,
        IMediator mediator,
        IOcmInformationRepository ocmInformationRepository)
    {
        this.cm10ApiClient = cm10ApiClient;
        this.mediator = mediator;
        this.ocmInformationRepository = ocmInformationRepository;
    }

    public async Task<EnrollmentPipelineCommandResponse> Handle(
        EnrollmentPipelineCommandRequest request,
        CancellationToken cancellationToken)
    {
        // Cancellation is checked explicitly only here; later steps rely on the token being passed
        // to each call.
        cancellationToken.ThrowIfCancellationRequested();

        // Any non-null error response from the shared prerequisite check is returned unchanged,
        // before any server call is made.
        var (getLicenseResponse, licenseError) = await OcmPipelineHelpers.ValidateEnrollmentPrerequisitesAsync(this.mediator, cancellationToken);
        if (licenseError is not null)
            return licenseError;

        if (getLicenseResponse.DeploymentId is null)
        {
            Serilog.Log.Error("License response did not contain DeploymentId — cannot proceed with enrollment");
            return CreateResponse(HandlerResponse.ResultType.UNAUTHORIZED, "REST_API_MSG_AN_ERROR_OCCURRED", "An error occurred");
        }

        // When the MDSS_VERSION environment variable is set, it overrides the version in the
        // request. The same value goes into the enroll request, the instance info and the vPack
        // check.
        var buildVersion = Environment.GetEnvironmentVariable("MDSS_VERSION") ?? request.MdssVersion;

        var existingOcmInfo = await this.ocmInformationRepository.GetFirst(cancellationToken);
        // Re-enrollment needs both an ENROLLED status and a non-blank stored InstanceId, so a row
        // that is ENROLLED but has a blank InstanceId is treated as a first-time enrollment.
        var isReEnrollment = existingOcmInfo?.EnrollStatus == EnrollStatus.ENROLLED
            && !string.IsNullOrWhiteSpace(existingOcmInfo.InstanceId);

        var enrollRequest = BuildEnrollRequest(request, existingOcmInfo, getLicenseResponse, isReEnrollment, buildVersion);

        var (enrollResponse, enrollError) = await this.CallEnrollAsync(request.ServerApi, enrollRequest, cancellationToken);
        if (enrollError is not null)
            return enrollError;

        // Both values are required because the token authorizes every call below and the
        // InstanceId is both stored and sent in the instance info.
        if (enrollResponse?.AgentToken is null || enrollResponse.InstanceId is null)
        {
            Serilog.Log.Error("CM10 enrollment returned no AgentToken or InstanceId — cannot proceed");
            return CreateResponse(HandlerResponse.ResultType.UNAUTHORIZED, "REST_API_MSG_FAILED_TO_ENROLL", "Enrollment to OCM failed");
        }

        // GetInfoAsync and PutInstanceInfoAsync are not wrapped in try/catch, so an exception from
        // either leaves Handle before the local row is touched.
        var infoResponse = await this.cm10ApiClient.GetInfoAsync(request.ServerApi, enrollResponse.AgentToken, cancellationToken);

        var instanceInfo = BuildInstanceInfo(enrollResponse.InstanceId, getLicenseResponse.DeploymentId, buildVersion);
        await this.cm10ApiClient.PutInstanceInfoAsync(request.ServerApi, enrollResponse.AgentToken, instanceInfo, cancellationToken);

        // The heartbeat result decides whether the config fetch runs and also supplies the stored
        // hashes, so it must run before FetchGeneralConfigAsync.
        var initialHeartbeat = await this.SendInitialHeartbeatAsync(request.ServerApi, enrollResponse.AgentToken, cancellationToken);
        var generalConfig = await this.FetchGeneralConfigAsync(request.ServerApi, enrollResponse.AgentToken, initialHeartbeat, cancellationToken);

        await this.EnsureVPackUploadedAsync(request.ServerApi, enrollResponse.AgentToken, buildVersion, cancellationToken);
        await this.PushLicenseToCm10Async(request.ServerApi, enrollResponse.AgentToken, getLicenseResponse.LicenseContent, cancellationToken);

        // The row read at the start is passed in and updated, not read again.
        return await this.PersistEnrollmentAsync(request, getLicenseResponse.DeploymentId, enrollResponse, infoResponse, initialHeartbeat, generalConfig, existingOcmInfo, cancellationToken);
    }

    /// <summary>
    /// Example: a stored row that is ENROLLED with InstanceId "abc" yields InstanceId "abc" and
    /// ActionBy "product", while no row yields an empty InstanceId and "admin". The null-forgiving
    /// operators hold because isReEnrollment implies a non-null row and InstanceId, and Handle has
    /// already rejected a null DeploymentId.
    /// </summary>
    private static Cm10EnrollRequest BuildEnrollRequest(
        EnrollmentPipelineCommandRequest request,
        OcmInformation? existingOcmInfo,
        GetLicenseQueryResponse getLicenseResponse,
        bool isReEnrollment,
        string buildVersion) => new()
    {
        InstanceId = isReEnrollment ? existingOcmInfo!.InstanceId! : string.Empty,
        DeploymentId = getLicenseResponse.DeploymentId!,
        RegCode = request.RegCode,
        Version = buildVersion,
        Hostname = Dns.GetHostName(),
        // admin = first-time enrollment, product = re-enrollment
        ActionBy = isReEnrollment ? "product" : "admin"
    };

    /// <summary>
    /// Turns the two known enroll failures into UNAUTHORIZED responses with different keys. Any
    /// other exception from EnrollAsync propagates out of Handle.
    /// </summary>
    private async Task<(Cm10EnrollResponse? EnrollResponse, EnrollmentPipelineCommandResponse? ErrorResponse)> CallEnrollAsync(
        string serverApi,
        Cm10EnrollRequest enrollRequest,
        CancellationToken cancellationToken)
    {
        try
        {
            var response = await this.cm10ApiClient.EnrollAsync(serverApi, enrollRequest, cancellationToken);
            return (response, null);
        }
        catch (Cm10TokenExpiredException)
        {
            return (null, CreateResponse(HandlerResponse.ResultType.UNAUTHORIZED, "REST_API_MSG_UNAUTHORIZED", "Request is unauthorized"));
        }
        catch (Cm10DeviceUnmanagedException)
        {
            return (null, CreateResponse(HandlerResponse.ResultType.UNAUTHORIZED, "REST_API_MSG_AN_ERROR_OCCURRED", "An error occurred"));
        }
    }

    /// <summary>
    /// Sends a heartbeat with both hashes null and returns null when the call fails. The exception
    /// filter lets Cm10DeviceUnmanagedException and Cm10TokenExpiredException escape, so those two
    /// still abort Handle before the row is saved.
    /// </summary>
    private async Task<Cm10HeartbeatResponse?> SendInitialHeartbeatAsync(
        string serverApi,
        string agentToken,
        CancellationToken cancellationToken)
    {
        try
        {
            var response = await this.cm10ApiClient.SendHeartbeatAsync(serverApi, agentToken, confHash: null, vconfHash: null, cancellationToken);
            if (response is null)
                Serilog.Log.Warning("EnrollmentPipeline: Initial heartbeat returned null — hashes will be populated on first job cycle");
            return response;
        }
        catch (Exception ex) when (ex is not Cm10DeviceUnmanagedException and not Cm10TokenExpiredException)
        {
            // Network failures should not roll back a valid enrollment — heartbeat will resync on first cycle
            Serilog.Log.Warning(ex, "EnrollmentPipeline: Initial heartbeat failed — will sync on first heartbeat cycle");
            return null;
        }
    }

    /// <summary>
    /// General config is fetched only when the heartbeat returned a ConfHash. Otherwise a completed
    /// null task is returned, and the stored heartbeat and fetch-config intervals stay null.
    /// </summary>
    private Task<Cm10GeneralConfig?> FetchGeneralConfigAsync(
        string serverApi,
        string agentToken,
        Cm10HeartbeatResponse? heartbeat,
        CancellationToken cancellationToken)
    {
        return heartbeat?.ConfHash is not null
            ? this.cm10ApiClient.GetGeneralConfigAsync(serverApi, agentToken, cancellationToken)
            : Task.FromResult<Cm10GeneralConfig?>(null);
    }

    /// <summary>
    /// Uploads the vPack only when the server reports none for buildVersion. Any exception from
    /// either call is logged and swallowed, so enrollment still completes.
    /// </summary>
    private async Task EnsureVPackUploadedAsync(
        string serverApi,
        string agentToken,
        string? buildVersion,
        CancellationToken cancellationToken)
    {
        try
        {
            var vpackExists = await this.cm10ApiClient.CheckVPackExistsAsync(serverApi, agentToken, buildVersion, cancellationToken);
            if (!vpackExists)
                await this.cm10ApiClient.UploadVPackAsync(serverApi, agentToken, cancellationToken);
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "EnrollmentPipeline: vPack check/upload failed — will retry on first heartbeat cycle");
        }
    }

    private async Task PushLicenseToCm10Async(
        string serverApi,
        string agentToken,
        string? licenseContent,
        CancellationToken cancellationToken)
    {
        // Null, empty or whitespace license content skips the push entirely.
        if (string.IsNullOrWhiteSpace(licenseContent)) return;

        try
        {
            // The hash is SHA-256 over the UTF-8 bytes, written as 64 lowercase hex characters and
            // sent along with the content.
            var hashBytes = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(licenseContent));
            var licenseHash = Convert.ToHexStringLower(hashBytes);
            await this.cm10ApiClient.PutLicenseAsync(serverApi, agentToken, licenseContent, licenseHash, cancellationToken);
        }
        catch (Exception ex)
        {
            // The failure is only logged; the enrollment result does not depend on this push.
            Serilog.Log.Warning(ex, "EnrollmentPipeline: License push to CM10 failed — CM10 will not have license info");
        }
    }

    private async Task<EnrollmentPipelineCommandResponse> PersistEnrollmentAsync(
        EnrollmentPipelineCommandRequest request,
        string deploymentId,
        Cm10EnrollResponse enrollResponse,
        Cm10InfoResponse? infoResponse,
        Cm10HeartbeatResponse? initialHeartbeat,
        Cm10GeneralConfig? generalConfig,
        OcmInformation? existingOcmInfo,
        CancellationToken cancellationToken)
    {
        // Without a local row there is nowhere to keep the token, so the server-side enrollment
        // just created is undone. An unenroll failure is only logged, and the result is ERROR
        // either way.
        if (existingOcmInfo is null)
        {
            Serilog.Log.Error("Cannot find OCM DB entry to update after enrollment — attempting to unenroll to avoid orphaned server-side enrollment");
            try
            {
                // AgentToken is non-null here because Handle rejected a null token earlier.
                await this.cm10ApiClient.UnenrollAsync(request.ServerApi, enrollResponse.AgentToken!, cancellationToken);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "EnrollmentPipeline: Rollback unenroll call failed — server-side enrollment may persist");
            }
            return CreateResponse(HandlerResponse.ResultType.ERROR, "REST_API_MSG_AN_ERROR_OCCURRED", "An error occurred");
        }

        PopulateEnrolledOcmInfo(existingOcmInfo, request, deploymentId, enrollResponse, infoResponse, initialHeartbeat, generalConfig);

        // A false return from Update yields ERROR, but the server-side enrollment is left in
        // place.
        if (!await this.ocmInformationRepository.Update(existingOcmInfo, cancellationToken))
        {
            Serilog.Log.Error("Failed to update OCM DB entry after CM10 enrollment");
            return CreateResponse(HandlerResponse.ResultType.ERROR, "REST_API_MSG_AN_ERROR_OCCURRED", "An error occurred");
        }

        return CreateResponse(HandlerResponse.ResultType.SUCCESS, "REST_API_MSG_SUCCESS", "Successful request");
    }

    private static void PopulateEnrolledOcmInfo(
        OcmInformation ocmInfo,
        EnrollmentPipelineCommandRequest request,
        string deploymentId,
        Cm10EnrollResponse enrollResponse,
        Cm10InfoResponse? infoResponse,
        Cm10HeartbeatResponse? initialHeartbeat,
        Cm10GeneralConfig? generalConfig)
    {
        // A single timestamp is taken, so TokenRefreshedAt, LastServerConnection and
        // LastConfigurationSync all hold the same Unix seconds.
        var nowEpoch = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        ocmInfo.ServerApi = request.ServerApi;
        ocmInfo.RegistrationCode = request.RegCode;
        ocmInfo.DeploymentId = deploymentId;
        ocmInfo.AgentToken = enrollResponse.AgentToken;
        ocmInfo.InstanceId = enrollResponse.InstanceId;
        // The previous GroupId is kept when the server assigns none.
        ocmInfo.GroupId = enrollResponse.AssignedGroup ?? ocmInfo.GroupId;
        ocmInfo.CmVersion = infoResponse?.CmVersion;
        ocmInfo.TokenRefreshedAt = nowEpoch;
        // These stay null whenever the config fetch was skipped or returned no Interval.
        ocmInfo.HeartbeatIntervalSeconds = generalConfig?.Interval?.Heartbeat;
        ocmInfo.FetchConfigIntervalSeconds = generalConfig?.Interval?.FetchConfig;
        // Both hashes are null when the initial heartbeat failed or returned null.
        ocmInfo.ConfHash = initialHeartbeat?.ConfHash;
        ocmInfo.VpackHash = initialHeartbeat?.VpackHash;
        ocmInfo.EnrollStatus = EnrollStatus.ENROLLED;
        ocmInfo.ConnectionStatus = ConnectionStatus.OCM_CONNECTED;
        ocmInfo.LastServerConnection = nowEpoch;
        ocmInfo.LastConfigurationSync = nowEpoch;
    }

    /// <summary>
    /// Platform is "windows" only on Win32NT; every other platform reports "linux". The OS name is
    /// the PlatformID enum name, and Timestamp is the current Unix seconds as a string.
    /// </summary>
    private static Cm10InstanceInfo BuildInstanceInfo(string instanceId, string deploymentId, string? version) => new()
    {
        InstanceId = instanceId,
        DeploymentId = deploymentId,
        Version = version,
        Platform = Environment.OSVersion.Platform == PlatformID.Win32NT ? "windows" : "linux",
        SystemInfo = new Cm10SystemInfo
        {
            Hostname = Dns.GetHostName(),
            Os = new Cm10OsInfo
            {
                Name = Environment.OSVersion.Platform.ToString(),
                Version = Environment.OSVersion.Version.ToString()
            }
        },
        Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()
    };

    /// <summary>
    /// Builds every response that Handle and its helpers return.
    /// </summary>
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
