/*
 * Asks the licensing service over gRPC whether the product license is valid and turns the reply
 * into a REST DTO. Each supported storage type gets its own licensed-user count, storage-user
 * count and validity flag. An RpcException from the call is logged and converted into a
 * CommunicationError response, so callers receive a result instead of an exception. Any other
 * exception propagates.
 */
namespace jalridex.mdcs.api.gateway
{
    using Grpc.Core;
    using jalridex.mdcs.common;
    using jalridex.mdcs.license.client;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    internal sealed class GetLicenseValidationQuery : IGetLicenseValidationQuery
    {
        #region Private members

        private readonly ILicenseClient _licenseClient;

        #endregion

        #region Constructors
        public GetLicenseValidationQuery(ILicenseClient licenseClient)
        {
            _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        }

        #endregion

        #region Public methods

        public async Task<LicenseValidationDto> Execute(CancellationToken cancellationToken = default)
        {
            LicenseValidationDto licenseValidationResponse;

            try
            {

                // The token is passed straight to the license client, and this method performs no
                // cancellation check of its own.
                LicenseValidationResponse validationResponse = await _licenseClient.Validate(cancellationToken).ConfigureAwait(false);

                // ValidationResult is converted by a plain enum cast, which works by numeric
                // value. The gRPC enum and LicenseValidationDto.ValidationResultType must
                // therefore keep their members in the same numeric order.
                licenseValidationResponse = new LicenseValidationDto()
                {
                    ValidationResult = (LicenseValidationDto.ValidationResultType)validationResponse.ValidationResult,
                    AmazonS3License = ToStorageLicenseValidationDto(validationResponse.AmazonS3LicenseResult),
                    BoxLicense = ToStorageLicenseValidationDto(validationResponse.BoxLicenseResult),
                    OneDriveLicense = ToStorageLicenseValidationDto(validationResponse.OneDriveLicenseResult),
                    SmbLicense = ToStorageLicenseValidationDto(validationResponse.SmbLicenseResult),
                    AzureBlobLicense = ToStorageLicenseValidationDto(validationResponse.AzureBlobLicenseResult),
                    AlibabaCloudLicense = ToStorageLicenseValidationDto(validationResponse.AlibabaCloudLicenseResult),
                    GoogleCloudLicense = ToStorageLicenseValidationDto(validationResponse.GoogleCloudLicenseResult),
                };
            }
            catch (RpcException e)
            {
                // The failure is written to the event log before the error DTO is built. In this
                // path the per-storage license fields are left unset.
                ServiceLogger.LogException(LoggerName.EventLog, "Unable to retrieve licensing information", e);

                licenseValidationResponse = new LicenseValidationDto
                {
                    ValidationResult = LicenseValidationDto.ValidationResultType.CommunicationError,
                    ResponseKey = "REST_API_MSG_LICENSE_VALIDATION_FAILED_LICENSING_SERVICE_NETWORK_ERROR",
                    ResponseMessage = "Unable to validate license because the network request made to the licensing service returned an error",
                    Result = RestResponse.ResultType.Error
                };
            }

            return licenseValidationResponse;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Maps one storage's license result. A null result, meaning the service sent nothing for
        /// that storage type, becomes an empty DTO with default values instead of null.
        /// </summary>
        private static StorageLicenseValidationDto ToStorageLicenseValidationDto(LicenseValidationResponse.Types.StorageLicenseResult storageLicenseResult)
        {
            if (storageLicenseResult == null)
            {
                return new StorageLicenseValidationDto();
            }
            return new StorageLicenseValidationDto
            {
                LicensedUsersCount = storageLicenseResult.LicensedUsersCount,
                StorageUsersCount = storageLicenseResult.StorageUsersCount,
                IsValid = storageLicenseResult.IsValid
            };
        }

        #endregion
    }
}
