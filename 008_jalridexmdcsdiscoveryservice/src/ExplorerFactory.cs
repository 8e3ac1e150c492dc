/*
 * Creates the OneDrive explorers for users, groups, sites and drive items. Each one is wired to
 * the request factories it needs and to the storage's credentials. The file explorer is created on
 * its own and then passed into the user, group and site explorers. Callers must therefore build it
 * first, and may share one instance among the other three.
 */
using System;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service
{
    public sealed class ExplorerFactory : IExplorerFactory
    {
        private readonly IUsersRequestsFactory _usersRequestsFactory;
        private readonly IGroupsRequestsFactory _groupsRequestsFactory;
        private readonly ISitesRequestsFactory _sitesRequestsFactory;
        private readonly IDriveRequestsFactory _driveRequestsFactory;
        private readonly IDriveItemsRequestsFactory _driveItemsRequestsFactory;

        /// <summary>
        /// All five request factories are required, and a null throws ArgumentNullException at
        /// construction.
        /// </summary>
        public ExplorerFactory(IUsersRequestsFactory usersRequestsFactory, IGroupsRequestsFactory groupsRequestsFactory,
            ISitesRequestsFactory sitesRequestsFactory,
            IDriveRequestsFactory driveRequestsFactory, IDriveItemsRequestsFactory driveItemsRequestsFactory)
        {
            _usersRequestsFactory =
                usersRequestsFactory ?? throw new ArgumentNullException(nameof(usersRequestsFactory));
            _groupsRequestsFactory =
                groupsRequestsFactory ?? throw new ArgumentNullException(nameof(groupsRequestsFactory));
            _sitesRequestsFactory =
                sitesRequestsFactory ?? throw new ArgumentNullException(nameof(sitesRequestsFactory));
            _driveRequestsFactory =
                driveRequestsFactory ?? throw new ArgumentNullException(nameof(driveRequestsFactory));
            _driveItemsRequestsFactory =
                driveItemsRequestsFactory ?? throw new ArgumentNullException(nameof(driveItemsRequestsFactory));
        }

        /// <summary>
        /// Only the drive-items request factory and the storage's credentials are used. The
        /// OneDriveStorage object itself is not kept.
        /// </summary>
        public IOneDriveFileExplorer CreateOneDriveFileExplorer(OneDriveStorage oneDriveStorage)
        {
            return new OneDriveFileExplorer(_driveItemsRequestsFactory, oneDriveStorage.StorageCredentials);
        }

        public IOneDriveUserExplorer CreateOneDriveUserExplorer(OneDriveStorage oneDriveStorage,
            IOneDriveFileExplorer oneDriveFileExplorer)
        {
            return new OneDriveUserExplorer(_usersRequestsFactory, _driveRequestsFactory, oneDriveFileExplorer,
                oneDriveStorage.StorageCredentials);
        }

        /// <summary>
        /// The group explorer has the widest set of dependencies. Besides the shared file explorer,
        /// it gets the groups, users, sites and drive request factories.
        /// </summary>
        public IOneDriveGroupExplorer CreateOneDriveGroupExplorer(OneDriveStorage oneDriveStorage,
            IOneDriveFileExplorer oneDriveFileExplorer)
        {
            return new OneDriveGroupExplorer(_groupsRequestsFactory, _usersRequestsFactory, _sitesRequestsFactory,
                _driveRequestsFactory, oneDriveFileExplorer, oneDriveStorage.StorageCredentials);
        }

        /// <summary>
        /// The site explorer receives the sites and drive request factories plus the given file
        /// explorer and credentials.
        /// </summary>
        public IOneDriveSiteExplorer CreateOneDriveSiteExplorer(OneDriveStorage oneDriveStorage,
            IOneDriveFileExplorer oneDriveFileExplorer)
        {
            return new OneDriveSiteExplorer(_sitesRequestsFactory, _driveRequestsFactory, oneDriveFileExplorer,
                oneDriveStorage.StorageCredentials);
        }
    }
}
