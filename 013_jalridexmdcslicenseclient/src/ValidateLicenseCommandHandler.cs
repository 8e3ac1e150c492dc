/*
 * Checks license validity for the system tenant through the licensing service and reports it in a
 * ValidateLicenseCommandResponse. Any returned status, including Expired or NotFound, still yields
 * a Success result, so callers must read LicenseValidation rather than Result. A gRPC failure
 * yields NetworkError with CommunicationError as the status.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.license.client;

internal sealed class ValidateLicenseCommandHandler : IRequestHandler<ValidateLicenseCommandRequest, ValidateLicenseCommandResponse>
{
    private readonly ILicenseClient _licenseClient;
    private readonly ILicenseTenantIdProvider _tenantIdProvider;

    public ValidateLicenseCommandHandler(
        ILicenseClient licenseClient,
        ILicenseTenantIdProvider tenantIdProvider)
    {
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        _tenantIdProvider = tenantIdProvider ?? throw new ArgumentNullException(nameof(tenantIdProvider));
    }

    public async Task<ValidateLicenseCommandResponse> Handle(ValidateLicenseCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation before the call throws rather than returning a response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var tenantId = await _tenantIdProvider.GetTenantIdForLicensingAsync(cancellationToken);
            // A null tenant id is sent as an empty string.
            var validateLicenseResult = await _licenseClient.Validate(new ValidateLicenseRequest { TenantId = tenantId ?? string.Empty }, cancellationToken);
            // The service's status is cast by number into ValidationResultType, so a service value
            // of 2 becomes NotFound. The two enums must keep matching numbers.
            return new ValidateLicenseCommandResponse
            {
                LicenseValidation = new LicenseValidationDto()
                {
                    ValidationResult = (LicenseValidationDto.ValidationResultType)validateLicenseResult.ValidationResult
                },
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = UiLocalizationKey.Success,
                ResponseMessage = "Successful request"
            };
        }
        catch (RpcException exception)
        {
            // CommunicationError is set here and in the query handler's catch, never taken from
            // the service.
            Log.Error(exception, "Unable to validate licensing information");
            return new ValidateLicenseCommandResponse()
            {
                LicenseValidation = new LicenseValidationDto()
                {
                    ValidationResult = LicenseValidationDto.ValidationResultType.CommunicationError
                },
                Result = HandlerResponse.ResultType.NetworkError,
                ResponseKey = UiLocalizationKey.LicenseActionFailedServiceNetworkError,
                ResponseMessage =
                    "Unable to perform license action because the network request made to the licensing service returned an error"
            };
        }
    }
}
