/*
 * Reprocesses one file named by OneDriveFileDiscoveryDetails. The constructor stores the details
 * in the base OneDriveDetails field, where StartFileDiscovery builds the file from them, and
 * StartDiscoveryProcess creates its identity and runs the shared ProcessDiscoveredFile. GetFileId
 * and AddFileToDatabase are overridden so that the record under DbFileId is replaced rather than a
 * new record being added.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.microsoft;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service
{
    // ReSharper disable once InconsistentNaming
    internal sealed class OneDriveProcessFileDiscovery : OneDriveDiscovery
    {

        public OneDriveProcessFileDiscovery(
            IFileProvider fileProvider,
            IScanProvider scanProvider,
            IEventBusService eventBus,
            IOneDriveUserExplorer oneDriveUserExplorer,
            IOneDriveGroupExplorer oneDriveGroupExplorer,
            IOneDriveSiteExplorer oneDriveSiteExplorer,
            OneDriveFileDiscoveryDetails oneDriveDetails,
            IProcessLogService processLogService,
            OneDriveStorage oneDriveStorage,
            IFileIdentityServiceFactory fileIdentityServiceFactory,
            IScanCacheManager scanCacheManager) 
            : base(eventBus, fileProvider, scanProvider, oneDriveUserExplorer, oneDriveGroupExplorer, oneDriveSiteExplorer, processLogService, oneDriveStorage, fileIdentityServiceFactory, scanCacheManager)
        {
            // Required because StartFileDiscovery reads these details to build the file, and
            // GetFileId and AddFileToDatabase read DbFileId.
            OneDriveDetails = oneDriveDetails ?? throw new System.ArgumentNullException(nameof(oneDriveDetails));
        }

        //ReSharper disable once UnusedParameter.Local
        protected override async Task StartDiscoveryProcess(
            Scan scan,
            string groupName = null,
            OneDriveFile oneDriveFile = null,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The identity result is discarded, so the file is processed even when its identity
            // already exists; only StartFileDiscovery supplies oneDriveFile, and the group name is
            // not used.
            _ = await CreateFileIdentity(oneDriveFile, scan.StorageId, false, cancellationToken).ConfigureAwait(false);
            await ProcessDiscoveredFile(
                oneDriveFile,
                scan,
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reusing DbFileId keeps the id of the record that is being reprocessed.
        /// </summary>
        protected override string GetFileId()
        {
            return OneDriveDetails.DbFileId;
        }

        protected override async Task AddFileToDatabase(File file, CancellationToken cancellationToken)
        {
            // Replace overwrites the stored record under DbFileId with the newly built one.
            await FileProvider.Replace(OneDriveDetails.DbFileId, file, cancellationToken).ConfigureAwait(false);
        }
    }
}
