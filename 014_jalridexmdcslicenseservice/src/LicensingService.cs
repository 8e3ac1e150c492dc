/*
 * Serves the Licensing gRPC calls using three collaborators. The licence wrapper checks
 * signatures, parses content and supplies this machine's deployment ids. The licence provider
 * stores the single licence. The user licenser does the final validation step and holds a cache
 * that every activation and deactivation clears. Both activation paths end in the shared Activate
 * method, and every failure reply carries a prefixed response key.
 */
using System.Globalization;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using jalridex.mdcs.models;
using Newtonsoft.Json;
using Serilog;

namespace jalridex.mdcs.license.service;

/// <summary>
/// gRPC Licensing: activation (online through the activation server, offline from a licence file),
/// the stored licence, deactivation and validation. A licence is accepted only when its signature
/// checks out (LicenseWrapper) and its deployment id is one of this machine's.
/// </summary>
public sealed class LicensingService(ILicenseWrapper licenseWrapper, ILicenseProvider licenseProvider,
    IUserLicenser userLicenser) : Licensing.LicensingBase
{
    /// <summary>Activation server that trades an activation key and deployment id for licence content.</summary>
    private const string ActivationUrlEnvName = "LICENSE_ACTIVATION_URL";
    /// <summary>
    /// Prepended to every ResponseKey, so "LICENSE_ACTIVATION_FAILED" goes out as
    /// "REST_API_MSG_LICENSE_ACTIVATION_FAILED".
    /// </summary>
    private const string KeyPrefix = "REST_API_MSG_";

    public override async Task<ActivationResponse> OnlineActivation(OnlineActivationRequest request, ServerCallContext context)
    {
        // The variable is read on every call, not cached. A missing or blank value fails at once,
        // without any network request.
        var url = Environment.GetEnvironmentVariable(ActivationUrlEnvName);
        if (string.IsNullOrWhiteSpace(url))
            return Failed("LICENSE_ACTIVATION_FAILED", "No activation server is configured");
        try
        {
            // A new HttpClient is created for each activation and disposed when the method
            // returns.
            using var http = new HttpClient();
            // Only the first possible deployment id is sent; if there is none, the parameter goes
            // out empty.
            var deploymentId = Uri.EscapeDataString(licenseWrapper.GetPossibleDeploymentIds().FirstOrDefault() ?? "");
            // Both query values are escaped, so characters such as & or = in the key cannot split
            // the query. GetStringAsync throws HttpRequestException on a non-success status, which
            // the catch below turns into a failure reply.
            var body = await http.GetStringAsync($"{url}?key={Uri.EscapeDataString(request.ActivationKey)}&deployment={deploymentId}",
                context.CancellationToken).ConfigureAwait(false);
            // Only HttpRequestException is caught. Other exceptions, such as a JSON parse error or
            // a cancelled request, leave the method.
            var result = JsonConvert.DeserializeObject<OnlineRestActivationResult>(body);
            // The property pattern rejects a null result or a non-Success result, and a Success
            // without content is also rejected. The server's own error message is used when it
            // sent one.
            if (result is not { Result: OnlineRestActivationResult.ResultType.Success } || result.LicenseContent is null)
                return Failed("LICENSE_ACTIVATION_FAILED_ACTIVATION_KEY_NOT_VALID", result?.ErrorMessage ?? "Activation refused");
            // The activation key is passed on so it is stored with the licence; offline activation
            // stores an empty key instead.
            return await Activate(result.LicenseContent, request.ActivationKey, context.CancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException e)
        {
            Log.Error(e, "Activation server unreachable");
            return Failed("LICENSE_ACTIVATION_FAILED", e.Message);
        }
    }

    /// <summary>
    /// No server is involved offline: the licence content goes straight to the same checks as an
    /// online activation.
    /// </summary>
    public override Task<ActivationResponse> OfflineActivation(OfflineActivationRequest request, ServerCallContext context) =>
        Activate(request.LicenseContent, string.Empty, context.CancellationToken);

    public override async Task<LicenseResponse> GetLicense(GetLicenseRequest request, ServerCallContext context)
    {
        // With no stored licence the call fails with gRPC NotFound instead of returning an empty
        // reply.
        var license = await licenseProvider.Get(context.CancellationToken).ConfigureAwait(false)
                      ?? throw new RpcException(new Status(StatusCode.NotFound, "No license found"));
        // Null fields become "" because generated protobuf string setters reject null.
        return new LicenseResponse
        {
            ProductId = license.ProductId ?? "", ProductName = license.ProductName ?? "",
            Expiration = new DateTimeOffset(DateTime.SpecifyKind(license.Expiration, DateTimeKind.Utc)).ToUnixTimeSeconds(),
            DeploymentId = license.DeploymentId ?? "", ActivationKey = license.ActivationKey ?? "",
            LicenseContent = license.LicenseContent ?? "",
            AmazonS3UserLimit = license.AmazonS3UserLimit, OneDriveUserLimit = license.OneDriveUserLimit,
            BoxUserLimit = license.BoxUserLimit, SmbUserLimit = license.SmbUserLimit,
            AzureBlobUserLimit = license.AzureBlobUserLimit, AlibabaCloudUserLimit = license.AlibabaCloudUserLimit,
            GoogleCloudUserLimit = license.GoogleCloudUserLimit, AzureFilesUserLimit = license.AzureFilesUserLimit,
        };
    }

    public override async Task<DeactivationResponse> Deactivation(DeactivationRequest request, ServerCallContext context)
    {
        // If nothing was deleted, the call reports Failure and leaves the licenser's cache
        // untouched.
        if (!await licenseProvider.Delete(context.CancellationToken).ConfigureAwait(false))
            return new DeactivationResponse
            {
                DeactivationResult = DeactivationResponse.Types.DeactivationResult.Failure,
                ResponseKey = KeyPrefix + "LICENSE_DEACTIVATION_FAILED", ResponseMessage = "No license to deactivate",
            };
        // The cache is cleared only after the licence is gone, and with no vendor type given.
        await userLicenser.InvalidateCache(cancellationToken: context.CancellationToken).ConfigureAwait(false);
        // UserInfo may be absent; the entry then logs a null user name.
        Log.Information("License deactivated by {UserName}", request.UserInfo?.UserName);
        return new DeactivationResponse { DeactivationResult = DeactivationResponse.Types.DeactivationResult.Successful };
    }

    public override async Task<LicenseValidationResponse> ValidateLicense(ValidateLicenseRequest request, ServerCallContext context)
    {
        var license = await licenseProvider.Get(context.CancellationToken).ConfigureAwait(false);
        // The signature is checked again on every validation, not only at activation. A missing
        // licence and a bad signature both report NotFound.
        if (license is null || !await licenseWrapper.IsSignatureValid(license.LicenseContent ?? "", context.CancellationToken).ConfigureAwait(false))
            return new LicenseValidationResponse { ValidationResult = LicenseValidationResponse.Types.ValidationResult.NotFound };
        // Compares against today's UTC date at midnight. A licence whose expiration is the start
        // of day D still validates throughout D, since D < D is false; from D+1 it reports
        // Expired.
        if (license.Expiration < DateTime.UtcNow.Date)
            return new LicenseValidationResponse { ValidationResult = LicenseValidationResponse.Types.ValidationResult.Expired };
        // Whatever the user licenser answers is returned unchanged.
        return await userLicenser.Check(license, context.CancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the same first id that online activation sends, or "" when the machine has none.
    /// </summary>
    public override Task<DeploymentIdResponse> GetCurrentDeploymentId(Empty request, ServerCallContext context) =>
        Task.FromResult(new DeploymentIdResponse { DeploymentId = licenseWrapper.GetPossibleDeploymentIds().FirstOrDefault() ?? "" });

    private async Task<ActivationResponse> Activate(string licenseContent, string activationKey, CancellationToken ct)
    {
        // Blank content is rejected before the wrapper is called, and the signature is checked
        // before any parsing.
        if (string.IsNullOrWhiteSpace(licenseContent) || !await licenseWrapper.IsSignatureValid(licenseContent, ct).ConfigureAwait(false))
            return Failed("LICENSE_ACTIVATION_FAILED_LICENSE_CONTENT_NOT_VALID", "The license signature is not valid");

        var map = licenseWrapper.ParseYaml(licenseContent);
        var deploymentId = map.GetValueOrDefault("deployment");
        // A missing deployment key and an id for another machine get the same failure key.
        if (deploymentId is null || !licenseWrapper.GetPossibleDeploymentIds().Contains(deploymentId))
            return Failed("LICENSE_ACTIVATION_FAILED_DEPLOYMENT_ID_MALFORMED", "The license is for another deployment");
        // A missing expiration gives null, which TryParse rejects. Parsing uses the invariant
        // culture, so the server's locale does not change how the date is read. A licence already
        // expired is refused here with the same key as an unreadable date.
        if (!DateTime.TryParse(map.GetValueOrDefault("expiration"), CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal, out var expiration) || expiration < DateTime.UtcNow.Date)
            return Failed("LICENSE_ACTIVATION_FAILED_EXPIRATION_DATE_NOT_VALID", "The license expiration date is not valid");

        // A new licence object is built, so the fields it does not set, such as the user limits,
        // keep their defaults.
        await licenseProvider.Save(new ActivationLicense
        {
            ActivationKey = activationKey, DeploymentId = deploymentId, Expiration = expiration,
            ProductId = map.GetValueOrDefault("product_id"), ProductName = map.GetValueOrDefault("product_name"),
            LicenseContent = licenseContent,
        }, ct).ConfigureAwait(false);
        // The cache is cleared for all vendors once the new licence is stored.
        await userLicenser.InvalidateCache(cancellationToken: ct).ConfigureAwait(false);
        return new ActivationResponse { ActivationResult = ActivationResponse.Types.ActivationResult.Successful };
    }

    /// <summary>
    /// Every activation failure shares this shape; only the key suffix and the message differ.
    /// </summary>
    private static ActivationResponse Failed(string key, string message) => new()
    {
        ActivationResult = ActivationResponse.Types.ActivationResult.Failure,
        ResponseKey = KeyPrefix + key, ResponseMessage = message,
    };
}
