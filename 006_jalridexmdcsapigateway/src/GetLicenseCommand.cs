/*
 * Reads the current license and its per-storage validation from the license client and returns
 * them as a LicenseDto. Both client calls run before the null check, so validation is requested
 * even when no license exists. A missing license gives NotFound, a gRPC failure in either call
 * gives UnableToRetrieve, and both cases are logged.
 */
using Grpc.Core;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetLicenseCommand : IGetLicenseCommand
{
    private readonly ILicenseClient _licenseClient;

    public GetLicenseCommand(ILicenseClient licenseClient)
    {
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
    }

    public async Task<LicenseDto> Execute(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var license = await _licenseClient.GetLicense(cancellationToken).ConfigureAwait(false);
            // Runs even when license is null, and its result is then unused. An RpcException here
            // discards a license that was already fetched and yields UnableToRetrieve.
            var licenseStorageValidationResult = await _licenseClient.Validate(cancellationToken).ConfigureAwait(false);

            if (license != null)
            {
                return new LicenseDto
                {
                    ProductId = license.ProductId,
                    ProductName = license.ProductName,
                    Expiration = license.Expiration,
                    DeploymentId = license.DeploymentId,
                    AmazonLicense = ToStorageLicenseDto(licenseStorageValidationResult?.AmazonS3LicenseResult),
                    OneDriveLicense = ToStorageLicenseDto(licenseStorageValidationResult?.OneDriveLicenseResult),
                    BoxLicense = ToStorageLicenseDto(licenseStorageValidationResult?.BoxLicenseResult),
                    SmbLicense = ToStorageLicenseDto(licenseStorageValidationResult?.SmbLicenseResult),
                    AzureBlobLicense = ToStorageLicenseDto(licenseStorageValidationResult?.AzureBlobLicenseResult),
                    ActivationKey = license.ActivationKey,
                    LicenseContent = license.LicenseContent,
                    Result = LicenseDto.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request"
                };
            }

            ServiceLogger.LogError(LoggerName.Service, "Failed to retrieve license - license does not exist in database");

            return new LicenseDto
            {
                Result = LicenseDto.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_LICENSE_NOT_FOUND",
                ResponseMessage = "No license found"
            };

        }
        catch (RpcException exception)
        {
            ServiceLogger.LogException(LoggerName.Service, "Failed to communicate with License Service to retrieve license ", exception, LogLevel.Error);

            return new LicenseDto
            {
                Result = LicenseDto.ResultType.UnableToRetrieve,
                ResponseKey = "REST_API_MSG_LICENSE_UNABLE_TO_RETRIEVE",
                ResponseMessage = "Unable to retrieve license"
            };
        }
    }

    /// <summary>
    /// Null input gives a StorageLicenseDto with its type's defaults rather than null, so every
    /// storage field of the LicenseDto is set. For example, a missing SMB entry yields an
    /// SmbLicense with default counts and IsValid.
    /// </summary>
    private static StorageLicenseDto ToStorageLicenseDto(LicenseValidationResponse.Types.StorageLicenseResult storageLicenseResult)
    {
        if (storageLicenseResult == null)
        {
            return new StorageLicenseDto();
        }

        return new StorageLicenseDto
        {
            LicensedUsersCount = storageLicenseResult.LicensedUsersCount,
            StorageUsersCount = storageLicenseResult.StorageUsersCount,
            IsValid = storageLicenseResult.IsValid
        };
    }
}
