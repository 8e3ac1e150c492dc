/*
 * Checks an SMB storage configuration and single files on it through a discovery client that the
 * factory builds from the stored share settings. A fresh client is created on each call, and no
 * client state is kept between calls. The storage test reports a share test that returns false, or
 * an SmbException, as FailedToTestStorage. The file test returns the discovered file on success
 * and turns an SmbException into FailedToTestIfFileExists with the invalid-path key; other
 * exceptions propagate from both methods.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class SmbValidator : IStorageValidator, ISmbValidator
    {
        private readonly ISmbClientFactory _smbClientFactory;
        private readonly SmbStorage _smbStorage;

        /// <summary>
        /// Both arguments are required; a null one throws ArgumentNullException when the validator
        /// is built.
        /// </summary>
        public SmbValidator(ISmbClientFactory smbClientFactory, SmbStorage smbStorage)
        {
            _smbClientFactory = smbClientFactory ?? throw new System.ArgumentNullException(nameof(smbClientFactory));
            _smbStorage = smbStorage ?? throw new System.ArgumentNullException(nameof(smbStorage));
        }

        public async Task<StorageValidationResult> TestIfStorageIsValid(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            try
            {
                // Client creation sits inside the try, so an SmbException raised while building
                // the client is also reported as a failed test.
                var smbClient = _smbClientFactory.CreateSmbDiscoveryClient(_smbStorage);

                var testShare = await smbClient.TestShare(cancellationToken).ConfigureAwait(false);

                return !testShare 
                    ? new StorageValidationResult
                    {
                        Result = StorageValidationResult.ResultType.FailedToTestStorage, 
                        ResponseKey = UiLocalizationKey.TestStorage.Failed, 
                        ResponseMessage = UiLocalizationMessage.TestStorage.Failed
                    }
                    : new StorageValidationResult
                    {
                        Result = StorageValidationResult.ResultType.Success,
                    };
            }
            catch (SmbException smbException)
            {
                // The full exception is logged, while the caller receives only the generic failure
                // key and message.
                ServiceLogger.LogException(LoggerName.Rest, "Unable to test SMB storage", smbException);
                return new StorageValidationResult
                {
                    Result = StorageValidationResult.ResultType.FailedToTestStorage,
                    ResponseKey = UiLocalizationKey.TestStorage.Failed,
                    ResponseMessage = UiLocalizationMessage.TestStorage.Failed,
                };
            }
        }
        
        public async Task<SmbFileValidationResult> TestIfFileExistsByPath(string filePath, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Unlike the storage test, the client is created outside the try, so an SmbException
            // raised here propagates instead of becoming a failure result.
            var discoveryClient = _smbClientFactory.CreateSmbDiscoveryClient(_smbStorage);

            try
            {
                var smbFile = await discoveryClient.DiscoverSingleFile(filePath,
                    cancellationToken).ConfigureAwait(false);

                return new SmbFileValidationResult
                {
                    SmbFile = smbFile,
                    Result = StorageValidationResult.ResultType.Success
                };
            }
            catch (SmbException smbException)
            {
                // Any SmbException from discovery is reported as an invalid path, whatever its
                // actual cause; the file path is kept in the log.
                ServiceLogger.LogException(LoggerName.Rest, $"Test if file exists failed for file {filePath}", smbException);

                return new SmbFileValidationResult
                {
                    Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
                    ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID",
                    ResponseMessage = "The specified path does not represent a valid file"
                };
            }
        }
    }
}
