/*
 * Defines the shared base for OneDrive discovery: storage-wide and single-file entry points both
 * end in the abstract StartDiscoveryProcess, which subclasses implement. Storage-wide scans pass
 * the source's group name and file scans pass a file built from OneDriveDetails.
 * ProcessFilesOfGroup and ProcessFilesOfRoot walk users, groups and sites through the explorer
 * interfaces, handing each a batch handler that the subclass has subscribed to. Each discovered
 * file then goes through ProcessDiscoveredFile, which builds a File record, stores it, logs it and
 * publishes a FileDiscoveredEvent, in that order. OneDriveDetails must be set before
 * StartFileDiscovery runs, because it is read there.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.microsoft;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service
{
    // ReSharper disable once InconsistentNaming
    internal abstract class OneDriveDiscovery : StorageDiscovery
    {
        /// <summary>
        /// Read by StartFileDiscovery to build the file to process; it stays null unless a subclass
        /// sets it, as OneDriveProcessFileDiscovery does in its constructor.
        /// </summary>
        internal OneDriveFileDiscoveryDetails OneDriveDetails;

        private readonly IOneDriveUserExplorer _oneDriveUserExplorer;
        private readonly IOneDriveGroupExplorer _oneDriveGroupExplorer;
        private readonly IOneDriveSiteExplorer _oneDriverSiteExplorer;
        private readonly OneDriveStorage _oneDriveStorage;

        /// <summary>
        /// Storage discovery calls this with the source's group name and a null file; file
        /// discovery calls it with a null group and the file to process.
        /// </summary>
        protected abstract Task StartDiscoveryProcess(
            Scan scan,
            string groupName = null,
            OneDriveFile storageFile = null,
            CancellationToken cancellationToken = default);

        protected OneDriveDiscovery(
            IEventBusService eventBus,
            IFileProvider fileProvider,
            IScanProvider scanProvider,
            IOneDriveUserExplorer oneDriveUserExplorer,
            IOneDriveGroupExplorer oneDriveGroupExplorer,
            IOneDriveSiteExplorer oneDriverSiteExplorer,
            IProcessLogService processLogService,
            OneDriveStorage oneDriveStorage,
            IFileIdentityServiceFactory fileIdentityServiceFactory,
            IScanCacheManager scanCacheManager) 
            : base(eventBus, fileProvider, scanProvider, processLogService, fileIdentityServiceFactory, scanCacheManager)
        {
            // Every dependency is checked here, so a missing one fails at construction rather than
            // midway through a scan.
            _oneDriveUserExplorer = oneDriveUserExplorer ?? throw new System.ArgumentNullException(nameof(oneDriveUserExplorer));
            _oneDriveGroupExplorer = oneDriveGroupExplorer ?? throw new System.ArgumentNullException(nameof(oneDriveGroupExplorer));
            _oneDriverSiteExplorer = oneDriverSiteExplorer ?? throw new System.ArgumentNullException(nameof(oneDriverSiteExplorer));
            _oneDriveStorage = oneDriveStorage ?? throw new System.ArgumentNullException(nameof(oneDriveStorage));
        }

        // ReSharper disable once UnusedParameter.Local
        protected override Task StartWebHookObjectDiscovery(Storage storage, Scan scan, WebHookMetadata metadata, CancellationToken cancellationToken=default)
        {
            // Webhook discovery is never carried out for OneDrive: after the cancellation check
            // the method always throws, with OperationCanceledException as the exception type.
            cancellationToken.ThrowIfCancellationRequested();
            throw new System.OperationCanceledException("OneDrive does not support WebHookObjectDiscovery");
        }

        // ReSharper disable once UnusedParameter.Local
        protected override async Task StartFileDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken=default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The file comes from OneDriveDetails and no group is passed, so the subclass works on
            // this one file only.
            var oneDriveFile = OneDriveFile.ToOneDriveFile(OneDriveDetails);
            await StartDiscoveryProcess(scan, null, oneDriveFile, cancellationToken).ConfigureAwait(false);
        }

        // ReSharper disable once UnusedParameter.Local
        protected override async Task StartStorageDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken=default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The cast requires storage.Source to be a OneDriveSource, otherwise it throws
            // InvalidCastException; a null or empty Group sends the subclasses to the root scan.
            var storageSource = (OneDriveSource)storage.Source;
            await StartDiscoveryProcess(scan, storageSource.Group, null, cancellationToken).ConfigureAwait(false);
        }

        protected async Task ProcessFilesOfGroup(
            string groupName,
            Scan scan,
            OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var groups = await _oneDriveGroupExplorer.RetrieveGroups(groupName, cancellationToken).ConfigureAwait(false);
            // Only the first group returned is used; any further matches for the same name are
            // ignored.
            var storageGroup = groups.FirstOrDefault();
            if (storageGroup == null)
            {
                // A group name that matches nothing stops the scan before any file is processed.
                throw new StorageDiscoveryException($"Base group {groupName} not found");
            }
            // The group's own files are processed before those of its members.
            await _oneDriveGroupExplorer.ProcessGroupFiles(storageGroup, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
            var groupMembers = await _oneDriveGroupExplorer.RetrieveGroupMembers(storageGroup, cancellationToken).ConfigureAwait(false);
            foreach (var groupMember in groupMembers)
            {
                // Cancellation is checked between members, so a member already being processed
                // runs until its explorer call returns or throws.
                cancellationToken.ThrowIfCancellationRequested();

                switch (groupMember.OwnerType)
                {
                    case DriveOwnerType.User:
                        await _oneDriveUserExplorer.ProcessUserFiles(groupMember, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
                        break;
                    case DriveOwnerType.Group:
                        await _oneDriveGroupExplorer.ProcessGroupFiles(groupMember, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
                        break;
                    case DriveOwnerType.Site:
                        await _oneDriverSiteExplorer.ProcessSiteFiles(groupMember, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
                        break;
                    default:
                        // An owner type outside User, Group and Site aborts the loop, and the
                        // members after it are not processed.
                        throw new System.ArgumentOutOfRangeException(nameof(groupMember.OwnerType),
                            $"No such owner type: {groupMember.OwnerType}");
                }
            }
        }

        protected async Task ProcessFilesOfRoot(
            Scan scan,
            OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // All three lists are fetched before any files are processed; users, then groups, then
            // sites are handled one at a time, each call awaited before the next.
            var users = await _oneDriveUserExplorer.RetrieveUsers(cancellationToken).ConfigureAwait(false);
            var groups = await _oneDriveGroupExplorer.RetrieveGroups(null, cancellationToken).ConfigureAwait(false);
            var sites = await _oneDriverSiteExplorer.RetrieveSites(cancellationToken).ConfigureAwait(false);
            foreach (var user in users)
            {
                await _oneDriveUserExplorer.ProcessUserFiles(user, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
            }
            foreach (var group in groups)
            {
                await _oneDriveGroupExplorer.ProcessGroupFiles(group, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
            }
            foreach (var site in sites)
            {
                await _oneDriverSiteExplorer.ProcessSiteFiles(site, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
            }
        }

        protected async Task ProcessDiscoveredFile(
            OneDriveFile discoveredFile,
            Scan scan,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // GetFileId and AddFileToDatabase are overridable, which lets single-file discovery
            // reuse an existing record id and replace that record.
            var fileId = GetFileId();
            var fileEntry = CreateFileEntry(discoveredFile, fileId, scan);

            // The record is stored before the event is published, so it already exists when the
            // event goes out.
            await AddFileToDatabase(fileEntry, cancellationToken).ConfigureAwait(false);
            await ProcessLogService.LogFileDiscoveredEvent(fileEntry, scan, _oneDriveStorage, cancellationToken).ConfigureAwait(false);
            LogFileDiscovered(fileEntry);
            
            // The event is routed using the CorePoolId from the storage's scan config.
            await PublishFileDiscoveredEvent(fileEntry, _oneDriveStorage.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Owner, File, DriveItem and DriveItem.ParentReference are read without checks, so each
        /// must be non-null; missing creation or modification times become
        /// DateTimeHelper.MinValueUtc.
        /// </summary>
        private static File CreateFileEntry(OneDriveFile file, string fileId, Scan scan)
        {
            var fileEntry = new File
            {
                Id = fileId,
                ScanId = scan.Id,
                FileOwner = new FileOwner
                {
                    UserId = file.Owner.Id,
                    FullName = file.Owner.FullName,
                    UserName = file.Owner.UserName,
                    EmailAddress = file.Owner.EmailAddress
                },
                Progress = new Progress(),
                Name = file.File.Name,
                Path = file.File.Path,
                Hash = file.File.Hash,
                Size = file.File.Size,
                ProcessingState = ProcessingState.InProgress,
                Created = file.DriveItem.CreatedDateTime?.DateTime ?? DateTimeHelper.MinValueUtc,
                LastModified = file.DriveItem.LastModifiedDateTime?.DateTime ?? DateTimeHelper.MinValueUtc,
                DiscoveryStarted = System.DateTime.UtcNow,
                FileProcessingDetails = FileProcessingDetails.Default,
                FileSource = new OneDriveFileSource
                {
                    DriveId = file.DriveId,
                    DriveItemId = file.DriveItem.Id,
                    OwnerType = file.Owner.OwnerType,
                    ParentFolderId = file.DriveItem.ParentReference.Id
                }
            };
            return fileEntry;
        }

        // ReSharper disable once ParameterHidesMember
        protected override async Task PublishFileDiscoveredEvent(FileBase fileBase, string corePoolId, CancellationToken cancellationToken=default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // RetryCount starts at 0, and the storage credentials travel with the event; the
            // FileSource cast requires the OneDriveFileSource set by CreateFileEntry.
            await EventBus.PublishFileDiscoveredEvent(new FileDiscoveredEvent
            {
                FileId = fileBase.Id,
                FileDownloadInformation = new file.operations.OneDriveFileDownloadInformation
                {
                    OneDriveCredentials = _oneDriveStorage.StorageCredentials,
                    FileSource = (OneDriveFileSource)fileBase.FileSource,
                    OwnerId = fileBase.FileOwner.UserId
                },
                RetryCount = 0,
                CorePoolId = corePoolId
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A new identity service is created on each call; the result is true when the identity is
        /// new, and only real-time discovery acts on it.
        /// </summary>
        protected async Task<bool> CreateFileIdentity(OneDriveFile oneDriveFile, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var isNewFile = await FileIdentityServiceFactory
                .CreateOneDriveFileIdentityService()
                .CreateFileIdentity(oneDriveFile, storageId, isFromRealTime, cancellationToken).ConfigureAwait(false);
            return isNewFile;
        }
    }
}
