/*
 * Activates the product online with a stored key and turns the license service's answer into an
 * ActivationDto, which pairs a result type with a response key and a readable message. Execute
 * first honours cancellation, then makes one ActivateOnline call through the injected license
 * client. An RpcException from that call is logged and reported as a plain activation failure.
 * Otherwise the returned ActivationResult picks exactly one DTO. Every failure kind except the
 * generic Failed also logs the service's own ResponseMessage.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Holds no state beyond the two constructor arguments, so a single instance can run Execute
/// repeatedly with the same key.
/// </summary>
internal sealed class OnlineActivationCommand : IActivationCommand
{
    private readonly ILicenseClient _licenseClient;
    private readonly OnlineActivationParameters _onlineActivationParameters;
        
    public OnlineActivationCommand(ILicenseClient licenseClient, OnlineActivationParameters onlineActivationParameters)
    {
        // Both dependencies are checked here, so Execute can use them without null checks.
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        _onlineActivationParameters = onlineActivationParameters ?? throw new ArgumentNullException(nameof(onlineActivationParameters));
    }

#pragma warning disable
    public async Task<ActivationDto> Execute(CancellationToken cancellationToken = default)
#pragma warning restore
    {
        // A token that is already cancelled throws OperationCanceledException here, before the
        // license service is called.
        cancellationToken.ThrowIfCancellationRequested();
            
        ActivationResponse activationResponse;
        try
        {
            // Only the Key from the parameters is sent; the token is also passed through, so
            // cancellation can interrupt the remote call as well.
            activationResponse = await _licenseClient.ActivateOnline(_onlineActivationParameters.Key, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (RpcException ex)
        {
            // Only RpcException is caught; any other exception, including cancellation raised
            // inside the call, propagates to the caller.
            ServiceLogger.LogException(LoggerName.License, "Failed to activate product", ex);
            // A transport or RPC failure gets the same key and message as a Failed result, so
            // callers cannot tell the two apart from the DTO alone.
            return new ActivationDto
            {
                Result = ActivationDto.ResultType.FailedToActivate,
                ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED",
                ResponseMessage = "Failed to activate this product"
            };
        }
            
        switch (activationResponse.ActivationResult)
        {
            case ActivationResponse.Types.ActivationResult.Success:
                return new ActivationDto
                {
                    Result = ActivationDto.ResultType.Success,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_SUCCESS",
                    ResponseMessage = "Successfully activated this product"
                };
            // Unlike the specific failure cases below, this branch writes nothing to the log.
            case ActivationResponse.Types.ActivationResult.Failed:
                return new ActivationDto
                {
                    Result = ActivationDto.ResultType.FailedToActivate,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED",
                    ResponseMessage = "Failed to activate this product"
                };
            case ActivationResponse.Types.ActivationResult.DeploymentIdNotValid:
                // The service-supplied ResponseMessage goes only to the log; the caller receives
                // the fixed key and message below.
                ServiceLogger.LogError(LoggerName.License, "Failed to activate product - " + activationResponse.ResponseMessage);
                return new ActivationDto
                {
                    Result = ActivationDto.ResultType.FailedToActivateDeploymentIdMalformed,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED_DEPLOYMENT_ID_MALFORMED",
                    ResponseMessage = "Failed to activate this product. The Deployment ID is malformed"
                };
            case ActivationResponse.Types.ActivationResult.ExpirationDateNotValid:
                ServiceLogger.LogError(LoggerName.License, "Failed to activate product - " + activationResponse.ResponseMessage);
                return new ActivationDto
                {
                    Result = ActivationDto.ResultType.FailedToActivateExpirationDateNotValid,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED_EXPIRATION_DATE_NOT_VALID",
                    ResponseMessage = "Failed to activate this product. The license expiration is not valid"
                };
            case ActivationResponse.Types.ActivationResult.ContentNotValid:
                ServiceLogger.LogError(LoggerName.License, "Failed to activate product - " + activationResponse.ResponseMessage);
                return new ActivationDto
                {
                    Result = ActivationDto.ResultType.FailedToActivateLicenseContentNotValid,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED_LICENSE_CONTENT_NOT_VALID",
                    ResponseMessage = "Failed to activate this product. The license is not valid"
                };
            case ActivationResponse.Types.ActivationResult.ActivationKeyNotValid:
                ServiceLogger.LogError(LoggerName.License, "Failed to activate product - " + activationResponse.ResponseMessage);
                return new ActivationDto
                {
                    Result = ActivationDto.ResultType.FailedToActivateActivationKeyNotValid,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED_ACTIVATION_KEY_NOT_VALID",
                    ResponseMessage = "Failed to activate this product. The activation key is not valid"
                };
            // An ActivationResult value without a case here, such as a newly added enum member,
            // throws instead of returning a DTO.
            default:
                throw new ArgumentOutOfRangeException(nameof(activationResponse.ActivationResult));
        }
    }
}
