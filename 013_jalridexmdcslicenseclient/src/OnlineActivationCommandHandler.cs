/*
 * Activates the product online with an activation key. Handle resolves the system tenant id and
 * sends the key, the caller's UserInfo and the tenant id to the licensing service. It then maps
 * the outcome: Successful becomes Success and Failure becomes Failed. Any gRPC error becomes
 * NetworkError, and an unrecognised result throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.license.client;

public sealed class OnlineActivationCommandHandler : IRequestHandler<OnlineActivationCommandRequest, OnlineActivationCommandResponse>
{
    private readonly ILicenseClient _licenseClient;
    private readonly ILicenseTenantIdProvider _tenantIdProvider;

    public OnlineActivationCommandHandler(
        ILicenseClient licenseClient,
        ILicenseTenantIdProvider tenantIdProvider)
    {
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        _tenantIdProvider = tenantIdProvider ?? throw new ArgumentNullException(nameof(tenantIdProvider));
    }

    public async Task<OnlineActivationCommandResponse> Handle(
        OnlineActivationCommandRequest request,
        CancellationToken cancellationToken)
    {
        // A cancelled token throws here, before any service call.
        cancellationToken.ThrowIfCancellationRequested();

        // Declared outside the try so the result can be used after it. The catch always returns,
        // so every path that continues has the result assigned.
        ActivationResponse activateOnlineResult;
        try
        {
            var tenantId = await _tenantIdProvider.GetTenantIdForLicensingAsync(cancellationToken);
            // A null tenant id is sent as an empty string. The key is passed as given, with no
            // local check.
            activateOnlineResult = await _licenseClient.ActivateOnline(
                new OnlineActivationRequest { ActivationKey = request.Key, UserInfo = request.UserInfo, TenantId = tenantId ?? string.Empty },
                cancellationToken);
        }
        catch (RpcException exception)
        {
            Log.Error(exception, "Failed to activate product");
            return new OnlineActivationCommandResponse
            {
                Result = HandlerResponse.ResultType.NetworkError,
                ResponseKey = UiLocalizationKey.LicenseActionFailedServiceNetworkError,
                ResponseMessage =
                    "Unable to perform license action because the network request made to the licensing service returned an error"
            };
        }

        switch (activateOnlineResult.ActivationResult)
        {
            case ActivationResponse.Types.ActivationResult.Successful:
                return new OnlineActivationCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseKey = UiLocalizationKey.LicenseActivationSuccess,
                    ResponseMessage = "Successfully activated this product"
                };
            case ActivationResponse.Types.ActivationResult.Failure:
                // The service's ResponseKey and ResponseMessage are returned unchanged, so the UI
                // text for failures comes from the service.
                Log.Error($"Failed to activate product - {activateOnlineResult.ResponseMessage}");

                return new OnlineActivationCommandResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseKey = activateOnlineResult.ResponseKey,
                    ResponseMessage = activateOnlineResult.ResponseMessage
                };
            default:
                // Thrown outside any try, so it reaches the caller as an exception instead of a
                // response.
                throw new ArgumentOutOfRangeException(nameof(activateOnlineResult.ActivationResult));
        }
    }
}

[Serializable]
public sealed class OnlineActivationCommandResponse : HandlerResponse;
