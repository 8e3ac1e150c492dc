/*
 * Activates the product offline from an uploaded license file. Handle reads the whole upload as
 * text, resolves the system tenant id, and sends the content with the caller's UserInfo to the
 * licensing service. Each stage fails into its own response. An unreadable upload gives Failed
 * with the activation-failed key. A gRPC error gives NetworkError. A failure reported by the
 * service passes the service's key and message through.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.license.client;

public sealed class OfflineActivationCommandHandler : IRequestHandler<OfflineActivationCommandRequest, OfflineActivationCommandResponse>
{
    private readonly ILicenseClient _licenseClient;
    private readonly ILicenseTenantIdProvider _tenantIdProvider;

    public OfflineActivationCommandHandler(
        ILicenseClient licenseClient,
        ILicenseTenantIdProvider tenantIdProvider)
    {
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        _tenantIdProvider = tenantIdProvider ?? throw new ArgumentNullException(nameof(tenantIdProvider));
    }

    public async Task<OfflineActivationCommandResponse> Handle(
        OfflineActivationCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        string offlineActivationContent;
        try
        {
            // Any exception while opening or reading the upload is caught and returned as Failed
            // rather than rethrown, including cancellation during the read.
            using var sr = new StreamReader(request.LicenseContent.OpenReadStream());
            // The file is read whole into memory as a string, with StreamReader's default UTF-8
            // decoding and byte-order-mark detection.
            offlineActivationContent = await sr.ReadToEndAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Failed to activate product offline");
            return new OfflineActivationCommandResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = UiLocalizationKey.LicenseActivationFailed,
                ResponseMessage = "Failed to activate this product"
            };
        }

        // Only RpcException is caught in the next block. Any other exception from the tenant
        // lookup or the activation call propagates to the caller.
        ActivationResponse activateOfflineResult;
        try
        {
            var tenantId = await _tenantIdProvider.GetTenantIdForLicensingAsync(cancellationToken);
            activateOfflineResult = await _licenseClient.ActivateOffline(new OfflineActivationRequest
            {
                LicenseContent = offlineActivationContent,
                UserInfo = request.UserInfo,
                TenantId = tenantId ?? string.Empty
            }, cancellationToken);
        }
        catch (RpcException exception)
        {
            Log.Error(exception, "Unable to validate licensing information");
            return new OfflineActivationCommandResponse
            {
                Result = HandlerResponse.ResultType.NetworkError,
                ResponseKey = UiLocalizationKey.LicenseActionFailedServiceNetworkError,
                ResponseMessage =
                    "Unable to perform license action because the network request made to the licensing service returned an error"
            };
        }

        // Unlike the online handler, every non-Successful result is treated as a failure rather
        // than thrown, including values outside the known set.
        if (activateOfflineResult.ActivationResult == ActivationResponse.Types.ActivationResult.Successful)
        {
            return new OfflineActivationCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = UiLocalizationKey.LicenseActivationSuccess,
                ResponseMessage = "Successfully activated this product"
            };
        }

        Log.Error($"Failed to activate product offline - {activateOfflineResult.ResponseMessage}");

        return new OfflineActivationCommandResponse
        {
            Result = HandlerResponse.ResultType.Failed,
            ResponseKey = activateOfflineResult.ResponseKey,
            ResponseMessage = activateOfflineResult.ResponseMessage
        };
    }
}

/// <summary>
/// Adds no members to HandlerResponse.
/// </summary>
[Serializable]
public sealed class OfflineActivationCommandResponse : HandlerResponse;
