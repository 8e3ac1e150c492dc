/*
 * Answers a license query by gathering three results from the licensing service: the stored
 * license, its validation status and the current deployment id. The three calls are started
 * together and awaited as a group, so their latency overlaps. When a license exists, its fields,
 * the validation result and the current deployment id are merged into one Success response.
 * Otherwise a NotFound response still carries the validation result. A gRPC failure in any of the
 * calls yields NetworkError with a CommunicationError validation status.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.license.client;

internal sealed class GetLicenseQueryHandler : IRequestHandler<GetLicenseQueryRequest, GetLicenseQueryResponse>
{
    private readonly ILicenseClient _licenseClient;
    private readonly ILicenseTenantIdProvider _tenantIdProvider;

    public GetLicenseQueryHandler(
        ILicenseClient licenseClient,
        ILicenseTenantIdProvider tenantIdProvider)
    {
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        _tenantIdProvider = tenantIdProvider ?? throw new ArgumentNullException(nameof(tenantIdProvider));
    }

    public async Task<GetLicenseQueryResponse> Handle(
        GetLicenseQueryRequest request,
        CancellationToken cancellationToken)
    {
        // Cancellation before any work throws instead of returning a response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var tenantId = await _tenantIdProvider.GetTenantIdForLicensingAsync(cancellationToken);
            // The calls start without being awaited, so they run concurrently. The two
            // tenant-scoped calls get the same tenant id, with null sent as an empty string.
            var getLicenseResultTask = _licenseClient.GetLicense(new GetLicenseRequest { TenantId = tenantId ?? string.Empty }, cancellationToken);
            var validateLicenseResultTask = _licenseClient.Validate(new ValidateLicenseRequest { TenantId = tenantId ?? string.Empty }, cancellationToken);
            var getCurrentDeploymentIdTask = _licenseClient.GetCurrentDeploymentId(cancellationToken);

            // WhenAll rethrows if any call fails, so an RpcException from any one of the three
            // reaches the catch below.
            await Task.WhenAll(validateLicenseResultTask, getLicenseResultTask, getCurrentDeploymentIdTask);

            // All three tasks have completed at this point, so these awaits only unwrap their
            // results.
            var getLicenseResult = await getLicenseResultTask;
            var validateLicenseResult = await validateLicenseResultTask;
            var getCurrentDeploymentIdResult = await getCurrentDeploymentIdTask;

            // The validation enum is cast by number, so a service value of 1 becomes Expired
            // whatever its name is on the service side. LicenseValidationDto.ValidationResultType
            // must keep matching numbers.
            if (getLicenseResult != null)
            {
                return new GetLicenseQueryResponse
                {
                    ProductId = getLicenseResult.ProductId,
                    ProductName = getLicenseResult.ProductName,
                    Expiration = getLicenseResult.Expiration,
                    DeploymentId = getLicenseResult.DeploymentId,
                    ActivationKey = getLicenseResult.ActivationKey,
                    LicenseContent = getLicenseResult.LicenseContent,
                    LicenseValidation = new LicenseValidationDto
                    {
                        ValidationResult = (LicenseValidationDto.ValidationResultType)validateLicenseResult.ValidationResult
                    },
                    CurrentDeploymentId = getCurrentDeploymentIdResult.DeploymentId,
                    Result = HandlerResponse.ResultType.Success,
                    ResponseKey = UiLocalizationKey.Success,
                    ResponseMessage = "Successful request"
                };
            }

            // Reached only when the service returns no license. Validation has still run, so its
            // result is returned alongside NotFound.
            Log.Error("Failed to retrieve license - license does not exist in database");
            return new GetLicenseQueryResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = UiLocalizationKey.LicenseNotFound,
                ResponseMessage = "No license found",
                LicenseValidation = new LicenseValidationDto
                {
                    ValidationResult = (LicenseValidationDto.ValidationResultType)validateLicenseResult.ValidationResult
                }
            };
        }
        catch (RpcException exception)
        {
            // The validation status is set to CommunicationError here because no service result
            // was received.
            Log.Error(exception, "Failed to communicate with License Service to retrieve license");
            return new GetLicenseQueryResponse
            {
                Result = HandlerResponse.ResultType.NetworkError,
                ResponseKey = UiLocalizationKey.LicenseActionFailedServiceNetworkError,
                ResponseMessage =
                    "Unable to perform license action because the network request made to the licensing service returned an error",
                LicenseValidation = new LicenseValidationDto
                {
                    ValidationResult = LicenseValidationDto.ValidationResultType.CommunicationError
                }
            };
        }
    }
}
