/*
 * Activates a license during settings import, using the activation key taken from the imported
 * file. A blank key means there is nothing to activate and counts as success with no
 * ActivationDto. Otherwise an online activation command is built from the licensing factory and
 * run, and its result decides the response.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal class ImportLicenseActivationCommandHandler : IRequestHandler<ImportLicenseActivationCommandRequest, ImportSettingsCommandResponse>
    {
        private readonly ILicensingCommandFactory _licensingCommandFactory;

        public ImportLicenseActivationCommandHandler(ILicensingCommandFactory licensingCommandFactory)
        {
            _licensingCommandFactory = licensingCommandFactory ?? throw new ArgumentNullException(nameof(licensingCommandFactory));
        }

        public async Task<ImportSettingsCommandResponse> Handle(ImportLicenseActivationCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            string maybeActivationKey = request.ActivationKey;

            // A null, empty or whitespace key such as " " skips activation entirely, so importing
            // a file without a key never fails at this step.
            if (string.IsNullOrWhiteSpace(maybeActivationKey)) return new ImportSettingsCommandResponse { ActivationDto = null, Result = ImportSettingsCommandResponse.ResultType.Success };
            
            ActivationDto activationDto = await _licensingCommandFactory
                .OnlineActivationCommand(new OnlineActivationParameters
                {
                        Key = maybeActivationKey
                })
                .Execute(cancellationToken)
                .ConfigureAwait(false);
                

            // Only FailedToActivate becomes a failure. Any other activation result is returned as
            // Success with its ActivationDto attached for the caller to inspect.
            if (activationDto.Result == ActivationDto.ResultType.FailedToActivate)
            {
                return new ImportSettingsCommandResponse
                {
                    Result = ImportSettingsCommandResponse.ResultType.FailedToActivateLicense, ActivationDto = activationDto,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED",
                    ResponseMessage = "REST_API_MSG_LICENSE_ACTIVATION_FAILED"
                };
            }

            return new ImportSettingsCommandResponse
            {
                ActivationDto = activationDto,
                Result = ImportSettingsCommandResponse.ResultType.Success
            };
        }
    }
}
