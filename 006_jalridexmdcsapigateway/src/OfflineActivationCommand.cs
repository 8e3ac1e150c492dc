/*
 * Activates a license offline by sending the stored license content to the license client and
 * turning the outcome into an ActivationDto with a result type, a response key and a message. Both
 * collaborators must be non-null at construction. Execute maps a gRPC failure, a non-activated
 * response and a success onto these DTOs, logging the two failure cases.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.common;
    using jalridex.mdcs.license.client;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Offline activation command.
    /// </summary>
    internal sealed class OfflineActivationCommand : IActivationCommand
    {
        /// <summary>
        /// Both fields are set once in the constructor and are never null afterwards.
        /// </summary>
        private readonly ILicenseClient _licenseClient;
        private readonly OfflineActivationParameters _offlineActivationParameters;

        /// <summary>
        /// Creates new instance of <see cref="OfflineActivationCommand"/>.
        /// </summary>
        /// <param name="licenseClient">License client.</param>
        /// <param name="offlineActivationParameters">Offline activation parameters.</param>
        public OfflineActivationCommand(ILicenseClient licenseClient, OfflineActivationParameters offlineActivationParameters)
        {
            _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
            _offlineActivationParameters = offlineActivationParameters ?? throw new ArgumentNullException(nameof(offlineActivationParameters));
        }

        /// <summary>
        /// Activate license.
        /// </summary>
        public async Task<ActivationDto> Execute(CancellationToken cancellationToken = default)
        {
            // Cancellation requested before the call throws OperationCanceledException instead of
            // returning a failure DTO.
            cancellationToken.ThrowIfCancellationRequested();

            ActivationResponse activationResponse;
            // Only Grpc.Core.RpcException is turned into a failure result, logged at debug level;
            // any other exception from the call propagates to the caller.
            try
            {
                activationResponse = await _licenseClient.ActivateOffline(_offlineActivationParameters.LicenseContent, cancellationToken).ConfigureAwait(false);
            }
            catch (Grpc.Core.RpcException e)
            {
                ServiceLogger.LogException(LoggerName.License, "Failed to deactivate product", e, LogLevel.Debug);
                return new ActivationDto
                {
                    Result = ActivationDto.ResultType.FailedToActivate,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED",
                    ResponseMessage = "Failed to activate this product"
                };
            }

            // Only the Activated result counts as success; every other ActivationResult value
            // falls through to the failure path below.
            if (activationResponse.ActivationResult == ActivationResponse.Types.ActivationResult.Activated)
            {
                return new ActivationDto
                {
                    Result = ActivationDto.ResultType.Success,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_SUCCESS",
                    ResponseMessage = "Successfully activated this product"
                };
            }

            // The response's own message is logged at error level, but the returned DTO carries
            // the same generic key and text as the RPC-failure path, so callers cannot tell the
            // two failures apart.
            ServiceLogger.LogError(LoggerName.License, "Failed to activate product offline - " + activationResponse.ResponseMessage);
            return new ActivationDto
            {
                Result = ActivationDto.ResultType.FailedToActivate,
                ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED",
                ResponseMessage = "Failed to activate this product"
            };
        }
    }
}
