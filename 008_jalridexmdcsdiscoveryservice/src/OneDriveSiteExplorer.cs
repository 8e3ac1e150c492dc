/*
 * Lists sites as owners and discovers files in a site's drives. ProcessSiteFiles fetches the
 * drives for the owner's id through the site-specific request. It then passes them, with the scan
 * and batch handler, to the base routine, which explores up to ten drives at a time.
 */
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

internal sealed class OneDriveSiteExplorer : OneDriveExplorer, IOneDriveSiteExplorer
{
    private readonly ISitesRequestsFactory _sitesRequestsFactory;

    private readonly IDriveRequestsFactory _driveRequestsFactory;

    private readonly StorageCredentials _storageCredentials;

    public OneDriveSiteExplorer(ISitesRequestsFactory sitesRequestsFactory, IDriveRequestsFactory driveRequestsFactory, IOneDriveFileExplorer oneDriveFileExplorer, StorageCredentials storageCredentials) : base(oneDriveFileExplorer)
    {
        _sitesRequestsFactory = sitesRequestsFactory ?? throw new ArgumentNullException(nameof(sitesRequestsFactory));
        _driveRequestsFactory = driveRequestsFactory ?? throw new ArgumentNullException(nameof(driveRequestsFactory));
        _storageCredentials = storageCredentials ?? throw new ArgumentNullException(nameof(storageCredentials));
    }

    public async Task<IEnumerable<OneDriveOwner?>> RetrieveSites(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The request runs once with the stored credentials; the conversion to owners is lazy and
        // runs again on each enumeration.
        var searchResult = await _sitesRequestsFactory.GetSites(_storageCredentials).
                            Execute(cancellationToken).ConfigureAwait(false);
        return searchResult.Select(o => o.ToOneDriveOwner());
    }

    public async Task ProcessSiteFiles(OneDriveOwner owner, Scan scan, OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Only owner.Id is used to fetch the drives; the whole owner is passed on, so every
        // discovered file is tagged with it.
        var drives = await _driveRequestsFactory.GetSitesDrives(owner.Id, _storageCredentials).
                            Execute(cancellationToken).ConfigureAwait(false);

        await DiscoverFiles(drives, owner, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
    }
}
