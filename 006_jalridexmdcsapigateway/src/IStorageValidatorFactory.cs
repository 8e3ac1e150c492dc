/*
 * Declares an internal factory of storage validators: one method takes any Storage, and five more
 * each take a specific model, namely AWS SDK, OneDrive, Box, SMB or Azure Blob.
 */
using System.Threading;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
  internal interface IStorageValidatorFactory
  {
    IStorageValidator CreateStorageValidator(Storage storage);
    /// <summary>
    /// Only this variant accepts a cancellation token when the validator is created.
    /// </summary>
    IStorageValidator CreateAwsSdkValidator(AwsSdkStorage awsSdkStorage, CancellationToken cancellationToken = default);

    IStorageValidator CreateOneDriveValidator(OneDriveStorage oneDriveStorage);

    IStorageValidator CreateBoxValidator(BoxStorage boxStorage);

    IStorageValidator CreateSmbValidator(SmbStorage smbStorage);

    IStorageValidator CreateAzureBlobValidator(AzureBlobStorage blobStorage);
  }
}
