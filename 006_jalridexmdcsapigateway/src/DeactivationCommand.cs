/*
 * Deactivates the product license through the license client and turns the outcome into a
 * DeactivationDto with a result code, a localisation key and a message. It first checks that a
 * license exists, then calls Deactivate. It maps the service's result enum case by case and logs
 * each failure.
 */
using Grpc.Core;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;

namespace jalridex.mdcs.api.gateway;

internal sealed class DeactivationCommand : IDeactivationCommand
{
   private readonly ILicenseClient _licenseClient;

   public DeactivationCommand(ILicenseClient licenseClient)
   {
       _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
   }
   public async Task<DeactivationDto> Execute(CancellationToken cancellationToken = default)
   {
       cancellationToken.ThrowIfCancellationRequested();

       // This call is outside the try, so an RpcException here propagates to the caller instead of
       // becoming FailedToDeactivate.
       var license = await _licenseClient.GetLicense(cancellationToken).ConfigureAwait(false);
       if (license == null)
       {
           // A missing license sets only the result, with no key or message.
           return new DeactivationDto
           {
               Result = DeactivationDto.ResultType.NotFound
           };
       }

       DeactivationResponse deactivationResponse;
       try
       {
           deactivationResponse = await _licenseClient.Deactivate(cancellationToken).ConfigureAwait(false);
       }
       catch (RpcException exception)
       {
           ServiceLogger.LogException(LoggerName.Service, "Failed to deactivate product", exception, LogLevel.Error);

           return new DeactivationDto
           {
               Result = DeactivationDto.ResultType.FailedToDeactivate,
               ResponseKey = "REST_API_MSG_LICENSE_DEACTIVATION_FAILED",
               ResponseMessage = "Unable to deactivate this product"
           };
       }

       switch (deactivationResponse.DeactivationResult)
       {
           case DeactivationResponse.Types.DeactivationResult.Success:
               return new DeactivationDto
               {
                   Result = DeactivationDto.ResultType.Success,
                   ResponseKey = "REST_API_MSG_LICENSE_DEACTIVATION_SUCCESSFUL",
                   ResponseMessage = "Successfully deactivated this product"
               };
           case DeactivationResponse.Types.DeactivationResult.FailedDeploymentIdMalformed:
               ServiceLogger.LogError(LoggerName.Service, "Failed to deactivate product - " + deactivationResponse.ResponseMessage);

               return new DeactivationDto
               {
                   Result = DeactivationDto.ResultType.FailedToDeactivateDeploymentIdMalformed,
                   ResponseKey = "REST_API_MSG_LICENSE_DEACTIVATION_FAILED_DEPLOYMENT_ID_MALFORMED",
                   ResponseMessage = "Failed to deactivate this product. The deployment ID is malformed"
               };
           // Unlike the malformed-id case, this passes the service's own message to the caller as
           // ResponseMessage.
           case DeactivationResponse.Types.DeactivationResult.Failed:
               ServiceLogger.LogError(LoggerName.Service, "Failed to deactivate product - " + deactivationResponse.ResponseMessage);

               return new DeactivationDto
               {
                   Result = DeactivationDto.ResultType.FailedToDeactivate,
                   ResponseKey = "REST_API_MSG_LICENSE_DEACTIVATION_FAILED",
                   ResponseMessage = deactivationResponse.ResponseMessage
               };
           // Any result value not listed above throws instead of mapping to a failure DTO.
           default:
               throw new ArgumentOutOfRangeException(nameof(deactivationResponse.DeactivationResult));
       }
   }
}
