/*
 * Lists users as owners and discovers files in a user's drives, following the same pattern as the
 * site explorer. It makes one request for the user's drives, then calls the base routine, which
 * hands each drive to the file explorer, ten at a time.
 */
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

internal sealed class OneDriveUserExplorer : OneDriveExplorer, IOneDriveUserExplorer
{
    private readonly IUsersRequestsFactory _usersRequestsFactory;

    private readonly IDriveRequestsFactory _driveRequestsFactory;

    private readonly StorageCredentials _storageCredentials;

    public OneDriveUserExplorer(IUsersRequestsFactory usersRequestsFactory, IDriveRequestsFactory driveRequestsFactory, IOneDriveFileExplorer oneDriveFileExplorer, StorageCredentials storageCredentials) : base(oneDriveFileExplorer)
    {
        _usersRequestsFactory = usersRequestsFactory ?? throw new ArgumentNullException(nameof(usersRequestsFactory));
        _driveRequestsFactory = driveRequestsFactory ?? throw new ArgumentNullException(nameof(driveRequestsFactory));
        _storageCredentials = storageCredentials ?? throw new ArgumentNullException(nameof(storageCredentials));
    }

    public async Task<IEnumerable<OneDriveOwner?>> RetrieveUsers(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Users are fetched in a single call with the stored credentials; conversion to owners
        // happens lazily when the caller enumerates the result.
        var users = await _usersRequestsFactory.GetUsers(_storageCredentials).
                        Execute(cancellationToken).ConfigureAwait(false);
        return users.Select(o => o.ToOneDriveOwner());
    }

    public async Task ProcessUserFiles(OneDriveOwner owner, Scan scan, OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // owner must be non-null, because its Id is read directly. The full owner travels with
        // each drive, so discovered files carry it.
        var drives = await _driveRequestsFactory.GetUserDrives(owner.Id, _storageCredentials).
                        Execute(cancellationToken).ConfigureAwait(false);

        await DiscoverFiles(drives, owner, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
    }
}
