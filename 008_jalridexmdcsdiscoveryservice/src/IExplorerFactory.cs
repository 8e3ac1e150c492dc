/*
 * Builds the OneDrive explorers for a storage. The user, group and site explorers each take a file
 * explorer, so that one must be created first.
 */
namespace jalridex.mdcs.discovery.service;

public interface IExplorerFactory
{
    IOneDriveFileExplorer CreateOneDriveFileExplorer(OneDriveStorage oneDriveStorage);
    IOneDriveUserExplorer CreateOneDriveUserExplorer(OneDriveStorage oneDriveStorage, IOneDriveFileExplorer oneDriveFileExplorer);
    IOneDriveGroupExplorer CreateOneDriveGroupExplorer(OneDriveStorage oneDriveStorage, IOneDriveFileExplorer oneDriveFileExplorer);
    IOneDriveSiteExplorer CreateOneDriveSiteExplorer(OneDriveStorage oneDriveStorage, IOneDriveFileExplorer oneDriveFileExplorer);
}
