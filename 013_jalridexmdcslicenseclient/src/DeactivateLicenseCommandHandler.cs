/*
 * Handles a MediatR deactivation command against the licensing service for the system tenant.
 * Handle first resolves the tenant id and then fetches the license. If there is no license it
 * returns NotFound, so deactivation is only requested for an existing license. The service's
 * deactivation outcome is mapped to a HandlerResponse with a UI localization key. A gRPC failure
 * at any step becomes a NetworkError response instead of an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.license.client;

public sealed class DeactivateLicenseCommandHandler : IRequestHandler<DeactivateLicenseCommandRequest, DeactivateLicenseCommandResponse>
{
    private readonly ILicenseClient _licenseClient;
    private readonly ILicenseTenantIdProvider _tenantIdProvider;

    public DeactivateLicenseCommandHandler(
        ILicenseClient licenseClient,
        ILicenseTenantIdProvider tenantIdProvider)
    {
        // Both dependencies are required, so a null one fails at construction rather than on the
        // first request.
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        _tenantIdProvider = tenantIdProvider ?? throw new ArgumentNullException(nameof(tenantIdProvider));
    }

    public async Task<DeactivateLicenseCommandResponse> Handle(
        DeactivateLicenseCommandRequest request,
        CancellationToken cancellationToken)
    {
        // An already-cancelled token throws OperationCanceledException here. It is not caught
        // below, because only RpcException is handled.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var tenantId = await _tenantIdProvider.GetTenantIdForLicensingAsync(cancellationToken);
            // A null tenant id is sent as an empty string. The same tenant id is reused for the
            // deactivation call below.
            var result = await _licenseClient.GetLicense(new GetLicenseRequest { TenantId = tenantId ?? string.Empty }, cancellationToken);
            if (result == null)
            {
                return new DeactivateLicenseCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseKey = UiLocalizationKey.LicenseNotFound,
                    ResponseMessage = "No license found"
                };
            }

            // The caller's UserInfo is forwarded, so the service receives who asked for the
            // deactivation.
            var deactivationResult = await _licenseClient.Deactivate(new DeactivationRequest
            {
                UserInfo = request.UserInfo,
                TenantId = tenantId ?? string.Empty
            }, cancellationToken);

            switch (deactivationResult.DeactivationResult)
            {
                case DeactivationResponse.Types.DeactivationResult.Successful:
                    return new DeactivateLicenseCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Success,
                        ResponseKey = UiLocalizationKey.LicenseDeactivationSuccessful,
                        ResponseMessage = "Successfully deactivated this product"
                    };
                case DeactivationResponse.Types.DeactivationResult.Failure:
                    // On Failure the service's own ResponseKey and ResponseMessage are passed
                    // through to the caller unchanged, so the UI text comes from the service.
                    Log.Error($"Failed to deactivate product - {deactivationResult.ResponseMessage}");

                    return new DeactivateLicenseCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Failed,
                        ResponseKey = deactivationResult.ResponseKey,
                        ResponseMessage = deactivationResult.ResponseMessage
                    };
                default:
                    // Any other result value throws. ArgumentOutOfRangeException is not an
                    // RpcException, so it escapes the catch and reaches the caller as an
                    // exception.
                    throw new ArgumentOutOfRangeException(nameof(deactivationResult.DeactivationResult));
            }
        }
        catch (Grpc.Core.RpcException exception)
        {
            Log.Error(exception, "Unable to deactivate the license");
            return new DeactivateLicenseCommandResponse
            {
                Result = HandlerResponse.ResultType.NetworkError,
                ResponseKey = UiLocalizationKey.LicenseActionFailedServiceNetworkError,
                ResponseMessage =
                    "Unable to perform license action because the network request made to the licensing service returned an error"
            };
        }
    }
}

/// <summary>
/// Adds no members to HandlerResponse; the handler fills Result, ResponseKey and ResponseMessage.
/// </summary>
[Serializable]
public sealed class DeactivateLicenseCommandResponse : HandlerResponse;
